/*
 * Drives the update dialog. CheckForUpdate opens it, asks the service for the latest release and
 * stores it in _available, then compares versions to set IsUpdateAvailable and the status text.
 * DownloadUpdate runs only after such a check has found a newer version. It reports progress
 * through DownloadProgress and passes the downloaded zip path to LaunchUpdaterAction. A null
 * result from the service means failure in both steps, and an exception during download is also
 * reported.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolleNix.Core.Services;
using SolleNix.ViewModels.Base;

namespace SolleNix.ViewModels;

/// <summary>
/// Checks for a newer version, downloads it with progress and hands the zip to the updater.
/// </summary>
public partial class UpdateDialogViewModel : ViewModelBase
{
    private readonly IUpdateService _updates;
    /// <summary>
    /// Holds the result of the last check; DownloadUpdate reads it, so the two commands must run in
    /// that order.
    /// </summary>
    private UpdateInfo? _available;

    [ObservableProperty] private bool _isOpen;
    [ObservableProperty] private string _statusMessage = string.Empty;
    [ObservableProperty] private bool _isUpdateAvailable;
    [ObservableProperty] private bool _isDownloading;
    [ObservableProperty] private int _downloadProgress;

    /// <summary>Set by App: starts the updater on the downloaded zip and ends the application.</summary>
    public Action<string>? LaunchUpdaterAction { get; set; }

    public UpdateDialogViewModel(IUpdateService updates)
    {
        _updates = updates;
    }

    [RelayCommand]
    private async Task CheckForUpdate()
    {
        IsOpen = true;
        // Reset before each check, so a later check that finds nothing newer disables the
        // download.
        IsUpdateAvailable = false;
        StatusMessage = "Hledám aktualizace…";
        _available = await _updates.CheckForUpdateAsync();
        // A null result is how the service signals that the check failed.
        if (_available == null)
            StatusMessage = "Kontrola aktualizací selhala.";
        else if (_updates.IsNewerVersion(_available))
        {
            IsUpdateAvailable = true;
            StatusMessage = $"K dispozici je nová verze {_available.Version} (nainstalovaná {_updates.CurrentVersion}).";
        }
        else
            StatusMessage = $"Máte aktuální verzi {_updates.CurrentVersion}.";
    }

    [RelayCommand]
    private async Task DownloadUpdate()
    {
        // Without a successful check that found a newer version, the command does nothing.
        if (_available == null || !IsUpdateAvailable) return;
        IsDownloading = true;
        try
        {
            // The callback writes each reported percentage; the test fake reports 50 and then 100,
            // leaving the property at 100.
            string? zipPath = await _updates.DownloadUpdateAsync(_available, p => DownloadProgress = p);
            // A null path is the service's failure signal; an exception takes the catch branch
            // instead.
            if (zipPath == null)
            {
                StatusMessage = "Stažení aktualizace selhalo.";
                return;
            }
            StatusMessage = "Aktualizace je stažena, spouštím instalaci…";
            LaunchUpdaterAction?.Invoke(zipPath);
        }
        catch (Exception ex)
        {
            StatusMessage = "Stažení aktualizace selhalo: " + ex.Message;
            ReportError(ex, "UpdateDialog.DownloadUpdate");
        }
        finally
        {
            // Cleared in finally, so success, a null result and an exception all end the
            // downloading state.
            IsDownloading = false;
        }
    }

    [RelayCommand]
    private void Close() => IsOpen = false;
}
