/*
 * Displays text in which every case-insensitive occurrence of a keyword is shown bold on a tinted
 * background. The Text and Highlight dependency properties share one change callback. Changing
 * either of them rebuilds all inlines of the inner MainTextBlock from scratch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Lantavia.UI.Views.SanadHa
{
    public partial class HighlightTextBlock : UserControl
    {
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Highlight
        {
            get => (string)GetValue(HighlightProperty);
            set => SetValue(HighlightProperty, value);
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(HighlightTextBlock),
            new PropertyMetadata(OnPropertyChanged));

        public static readonly DependencyProperty HighlightProperty =
            DependencyProperty.Register(nameof(Highlight), typeof(string), typeof(HighlightTextBlock),
            new PropertyMetadata(OnPropertyChanged));

        public HighlightTextBlock()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This single static callback serves both properties. The sender is always a
        /// HighlightTextBlock, because only this class registers the callback.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HighlightTextBlock)d).UpdateHighlight();
        }

        private void UpdateHighlight()
        {
            // Clearing first means a null or empty Text leaves the control blank instead of
            // showing stale runs.
            MainTextBlock.Inlines.Clear();
            if (string.IsNullOrEmpty(Text)) return;

            var text = Text;
            // Highlight is trimmed before matching. A null or whitespace-only value shows the text
            // without any highlighting.
            var keyword = Highlight?.Trim();

            if (string.IsNullOrEmpty(keyword))
            {
                MainTextBlock.Inlines.Add(new Run(text));
                return;
            }

            var comparison = StringComparison.OrdinalIgnoreCase;
            int index = 0;

            // The loop scans left to right, adding the unmatched text and then the match as
            // separate runs, and resumes after each match so matches never overlap. For example,
            // with Text "abcabc" and Highlight "BC", the runs are "a", bold "bc", "a", bold "bc",
            // and finally an empty run.
            while (true)
            {
                int found = text.IndexOf(keyword, index, comparison);
                if (found < 0)
                {
                    MainTextBlock.Inlines.Add(new Run(text.Substring(index)));
                    break;
                }

                if (found > index)
                    MainTextBlock.Inlines.Add(new Run(text.Substring(index, found - index)));

                // The highlighted run is cut from Text, not taken from the keyword, so it keeps
                // the original casing of the text.
                MainTextBlock.Inlines.Add(new Run(text.Substring(found, keyword.Length))
                {
                    Background = new BrushConverter().ConvertFrom("#40A0CFFF") as Brush,
                    FontWeight = FontWeights.Bold
                });

                index = found + keyword.Length;
            }
        }
    }
}
