using CommunityToolkit.Mvvm.ComponentModel;

namespace SolleNix.ViewModels.Base;

/// <summary>
/// Base ViewModel for all Bralelix Tools ViewModels.
/// Provides loading state and error handling.
/// </summary>
public abstract partial class ViewModelBase : ObservableObject
{
    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    [ObservableProperty]
    private string _toastMessage = string.Empty;

    /// <summary>
    /// Shows a temporary toast notification. Automatically clears after the specified duration.
    /// </summary>
    protected async void ShowToast(string message, int durationMs = 2000)
    {
        // The caller does not wait; this returns at the first await while the delay runs on.
        ToastMessage = message;
        await Task.Delay(durationMs);
        // Clears only if no different toast replaced this one during the delay, so a newer message
        // keeps its own duration.
        if (ToastMessage == message)
            ToastMessage = string.Empty;
    }

    /// <summary>
    /// Shared callback for reporting errors to remote monitoring.
    /// </summary>
    public static Action<Exception, string?>? RemoteErrorCallback { get; set; }

    /// <summary>
    /// Shared callback for clipboard access.
    /// </summary>
    public static Action<string>? ClipboardCallback { get; set; }

    /// <summary>Reports an error to the remote monitoring system.</summary>
    protected static void ReportError(Exception ex, string? context = null)
        => RemoteErrorCallback?.Invoke(ex, context);

    /// <summary>
    /// Override to load data when the page is navigated to.
    /// </summary>
    public virtual Task InitializeAsync() => Task.CompletedTask;
}
