using System.Windows;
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

        // App builds the master key from Password after login, so the registration password is
        // copied into it first.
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

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Application.Current.Shutdown();
    }
}
