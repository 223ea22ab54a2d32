/*
 * A progress line made of text and a message type, with both setters going through the inherited
 * SetProperty from ViewModelBase.
 */
using Lantavia.Core.Enums;
using Lantavia.UI.ViewModels;

namespace Lantavia.Core.Models.General
{
    public class ProgressMessage : ViewModelBase
    {
        private string _text;
        public string Text { get => _text; set => SetProperty(ref _text, value); }

        private ProgressMessageType _type;
        public ProgressMessageType Type { get => _type; set => SetProperty(ref _type, value); }
    }


}
