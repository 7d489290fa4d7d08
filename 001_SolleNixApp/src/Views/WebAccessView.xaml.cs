/*
 * Code-behind that only builds this control's XAML-defined content through InitializeComponent.
 */
using System.Windows.Controls;

namespace SolleNix.App.Views;

public partial class WebAccessView : UserControl
{
    public WebAccessView()
    {
        InitializeComponent();
    }
}
