/*
 * Backs the settings screen: it lists, creates and deletes backups, restores one after a
 * confirmation step, and activates or clears the licence. Backup work goes through RunAsync, which
 * clears ErrorMessage, toggles IsLoading and turns failures into ErrorMessage plus ReportError.
 * Restoring takes two commands: RestoreBackup only shows the confirmation, and ConfirmRestore runs
 * the restore and then calls AfterRestoreRestartAction. IsPremium mirrors the licence service and
 * is refreshed by its PremiumChanged event.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolleNix.Core.Models;
using SolleNix.Core.Services;
using SolleNix.ViewModels.Base;

namespace SolleNix.ViewModels;

/// <summary>
/// Backups (list, create, delete, restore then restart) and the licence.
/// </summary>
public partial class SettingsViewModel : ViewModelBase
{
    private readonly IBackupService _backupService;
    private readonly ILicenseService _license;

    [ObservableProperty] private List<BackupInfo> _backups = new();
    [ObservableProperty] private BackupInfo? _selectedBackup;
    [ObservableProperty] private bool _isRestoreConfirmVisible;
    [ObservableProperty] private string _licenseEmail = string.Empty;
    [ObservableProperty] private string _licenseKey = string.Empty;
    [ObservableProperty] private bool _isPremium;

    /// <summary>Set by App: restarts the application on the restored database.</summary>
    public Action? AfterRestoreRestartAction { get; set; }

    public SettingsViewModel(IBackupService backupService, ILicenseService license)
    {
        _backupService = backupService;
        _license = license;
        // Read once here; the handler on the next line keeps it in step later, including after
        // ClearLicense.
        IsPremium = license.IsPremium;
        license.PremiumChanged += (_, _) => IsPremium = license.IsPremium;
    }

    public override async Task InitializeAsync()
    {
        // When no licence is loaded, an e-mail already typed into the form is kept.
        LicenseEmail = _license.Current?.Email ?? LicenseEmail;
        await RunAsync(LoadBackupsAsync, "Settings.InitializeAsync");
    }

    private async Task LoadBackupsAsync() => Backups = await _backupService.ListBackupsAsync();

    /// <summary>Errors of the backup operations go to ErrorMessage.</summary>
    private async Task RunAsync(Func<Task> action, string context)
    {
        // The previous error is cleared first, so a successful operation leaves no stale message.
        ErrorMessage = string.Empty;
        IsLoading = true;
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            ReportError(ex, context);
        }
        finally
        {
            // In finally, so the busy flag drops on failure too.
            IsLoading = false;
        }
    }

    [RelayCommand]
    private Task CreateBackup() => RunAsync(async () =>
    {
        await _backupService.CreateBackupAsync("manual");
        // The list is reloaded so the new backup appears at once.
        await LoadBackupsAsync();
        ShowToast("Záloha byla vytvořena.");
    }, "Settings.CreateBackup");

    [RelayCommand]
    private Task DeleteBackup() => SelectedBackup is not { } backup ? Task.CompletedTask : RunAsync(async () =>
    {
        await _backupService.DeleteAsync(backup.Path);
        await LoadBackupsAsync();
    }, "Settings.DeleteBackup");

    [RelayCommand]
    private void RestoreBackup() => IsRestoreConfirmVisible = SelectedBackup != null;

    [RelayCommand]
    private void CancelRestore() => IsRestoreConfirmVisible = false;

    [RelayCommand]
    private Task ConfirmRestore()
    {
        // Hidden before the selection check, so the confirmation closes even when nothing is
        // selected.
        IsRestoreConfirmVisible = false;
        return SelectedBackup is not { } backup ? Task.CompletedTask : RunAsync(async () =>
        {
            // The restart runs only when RestoreAsync reports true; a false result leaves the
            // application running and sets no message.
            if (await _backupService.RestoreAsync(backup.Path))
                AfterRestoreRestartAction?.Invoke();
        }, "Settings.ConfirmRestore");
    }

    [RelayCommand]
    private async Task ActivateLicense()
    {
        // Not wrapped in RunAsync: the service's error text goes straight to ErrorMessage, and an
        // empty string clears it on success.
        var (ok, error) = await _license.ActivateAsync(LicenseEmail, LicenseKey);
        ErrorMessage = error ?? string.Empty;
        if (!ok) return;
        // The key is cleared only after a successful activation, so a refused key stays in the
        // field for correction.
        LicenseKey = string.Empty;
        ShowToast("Licence byla aktivována.");
    }

    [RelayCommand]
    private Task ClearLicense() => _license.ClearAsync();
}
