/*
 * Code-behind for the login window. It copies PasswordBox text into LoginViewModel, runs
 * registration or login when Enter is pressed, and shuts the whole app down from the close button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolleNix.ViewModels;

namespace SolleNix.App.Views;

public partial class LoginView : Window
{
    public LoginView()
    {
        InitializeComponent();
    }

    private async void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
            return;

        if (DataContext is not LoginViewModel vm)
            return;

        // On first run the registration password is also copied into Password. App later reads
        // Password to set the master key once LoggedInUser is assigned.
        if (vm.IsFirstRun)
        {
            vm.Password = vm.RegPassword;
            await vm.RegisterFirstUserCommand.ExecuteAsync(null);
        }
        else
        {
            await vm.LoginUserCommand.ExecuteAsync(null);
        }
    }

    // A PasswordBox cannot be bound, so its text is handed to the view model here.
    private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is LoginViewModel vm)
            vm.Password = ((PasswordBox)sender).Password;
    }

    /// <summary>
    /// Keeps the registration password separate from the login password until Enter copies it over.
    /// </summary>
    private void RegPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is LoginViewModel vm)
            vm.RegPassword = ((PasswordBox)sender).Password;
    }

    /// <summary>
    /// Shuts down the whole application rather than just closing this window.
    /// </summary>
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Application.Current.Shutdown();
    }
}
