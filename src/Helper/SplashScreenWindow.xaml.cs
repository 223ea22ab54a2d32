using System.Windows;
using System.Windows.Controls;

namespace Lantavia.UI.Views.Helper;
/// <summary>
/// Interaction logic for SplashScreenWindow.xaml
/// </summary>
public partial class SplashScreenWindow : Window
{
    public SplashScreenWindow()
    {
        InitializeComponent();
    }
}
