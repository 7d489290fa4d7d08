/*
 * Code-behind for the main window. Clicking the banner opens the current ad's link in the default
 * browser, or the checkout URL when the ad has none.
 */
using SolleNix.ViewModels;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolleNix.App.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private void Banner_Click(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is not MainViewModel vm)
            return;

        var url = vm.CurrentAd?.TargetUrl;
        if (string.IsNullOrWhiteSpace(url))
            url = vm.StripeCheckoutUrl;
        if (string.IsNullOrWhiteSpace(url))
            return;

        // Only absolute http or https URLs are opened; anything else, such as a file path, is
        // ignored.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            return;

        Process.Start(new ProcessStartInfo { FileName = uri.AbsoluteUri, UseShellExecute = true });
    }
}
