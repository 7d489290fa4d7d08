using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;
using SolleNix.ViewModels.Base;

namespace SolleNix.ViewModels;

/// <summary>
/// Sign-in, or on the first run the registration of the first user. App watches LoggedInUser and
/// makes the master key from Password.
/// </summary>
public partial class LoginViewModel : ViewModelBase
{
    private readonly IAuthService _auth;

    [ObservableProperty] private bool _isFirstRun;
    [ObservableProperty] private string _login = string.Empty;
    [ObservableProperty] private string _password = string.Empty;
    [ObservableProperty] private string _regJmeno = string.Empty;
    [ObservableProperty] private string _regPrijmeni = string.Empty;
    [ObservableProperty] private string _regLogin = string.Empty;
    [ObservableProperty] private string _regPassword = string.Empty;
    [ObservableProperty] private Uzivatel? _loggedInUser;

    public LoginViewModel(IAuthService auth)
    {
        _auth = auth;
    }

    public override async Task InitializeAsync() => IsFirstRun = !await _auth.HasAnyUserAsync();

    [RelayCommand]
    private async Task LoginUser()
    {
        ErrorMessage = string.Empty;
        var (user, error) = await _auth.LoginAsync(Login, Password);
        if (user == null)
        {
            ErrorMessage = error ?? string.Empty;
            return;
        }
        LoggedInUser = user;
    }

    [RelayCommand]
    private async Task RegisterFirstUser()
    {
        if (string.IsNullOrWhiteSpace(RegLogin) || string.IsNullOrEmpty(RegPassword))
        {
            ErrorMessage = "Vyplňte přihlašovací jméno a heslo.";
            return;
        }
        await _auth.RegisterAsync(RegJmeno, RegPrijmeni, RegLogin, RegPassword);
        // The new user signs in at once; the registration password becomes Password before
        // LoggedInUser is set, since App makes the master key from it.
        Login = RegLogin;
        Password = RegPassword;
        IsFirstRun = false;
        await LoginUser();
    }
}
