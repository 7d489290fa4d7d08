/*
 * Once loaded, hands the ToolsViewModel a delegate that puts text on the WPF clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using SolleNix.ViewModels;

namespace SolleNix.App.Views;

public partial class ToolsView : UserControl
{
    public ToolsView()
    {
        InitializeComponent();
        // DataContext is read at load time, not in the constructor.
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is ToolsViewModel vm)
            vm.CopyToClipboard = text => Clipboard.SetText(text);
    }
}
