/*
 * Code-behind for the source selector view; its constructor only loads the XAML.
 */
using Lantavia.Core.Enums;

namespace Lantavia.UI.Views.SanadSourceSystem;

public partial class SanadSourceSelectorView
{
    


    public SanadSourceSelectorView()
    {
        InitializeComponent();

    }

  
}
