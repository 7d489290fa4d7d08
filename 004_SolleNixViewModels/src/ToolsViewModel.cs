/*
 * Generates random passwords of a chosen length from a fixed character set and hands them to a
 * clipboard delegate that the view supplies.
 */
using System.Security.Cryptography;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolleNix.ViewModels.Base;

namespace SolleNix.ViewModels;

/// <summary>
/// Password generator; ToolsView sets CopyToClipboard.
/// </summary>
public partial class ToolsViewModel : ViewModelBase
{
    private const string Alphabet =
        "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789!@#$%&*()-_=+[]{}.,:;?";

    [ObservableProperty] private int _passwordLength = 16;
    [ObservableProperty] private string _generatedPassword = string.Empty;

    public Action<string>? CopyToClipboard { get; set; }

    [RelayCommand]
    private void GeneratePassword() => GeneratedPassword = RandomNumberGenerator.GetString(Alphabet, PasswordLength);

    [RelayCommand]
    private void CopyPassword()
    {
        // Before the first generation there is nothing to copy, so no copy is made and no toast is
        // shown.
        if (GeneratedPassword.Length == 0) return;
        CopyToClipboard?.Invoke(GeneratedPassword);
        ShowToast("Heslo zkopírováno do schránky.");
    }
}
