using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolleNix.ViewModels.Base;

namespace SolleNix.ViewModels;

/// <summary>
/// Import from the legacy .sdf database and the clearing of all records; App sets both actions.
/// </summary>
public partial class ImportViewModel : ViewModelBase
{
    /// <summary>The application's database, beside the executable as App places it.</summary>
    private static readonly string DbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SolleNix.db");

    [ObservableProperty] private string _selectedFilePath = string.Empty;
    [ObservableProperty] private string _resultMessage = string.Empty;
    [ObservableProperty] private bool _isClearConfirmVisible;

    /// <summary>(legacy file path, database path) → summary text.</summary>
    public Func<string, string, string>? ImportAction { get; set; }

    /// <summary>Deletes all records of the database at the given path.</summary>
    public Action<string>? ClearDataAction { get; set; }

    [RelayCommand]
    private async Task Import()
    {
        ErrorMessage = ResultMessage = string.Empty;
        if (string.IsNullOrWhiteSpace(SelectedFilePath))
        {
            ErrorMessage = "Nejprve vyberte soubor databáze (.sdf).";
            return;
        }
        if (ImportAction is not { } import) return;
        IsLoading = true;
        try
        {
            string path = SelectedFilePath;
            ResultMessage = await Task.Run(() => import(path, DbPath));
        }
        catch (Exception ex)
        {
            ErrorMessage = "Import selhal: " + ex.Message;
            ReportError(ex, "Import.Import");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void ClearData() => IsClearConfirmVisible = true;

    [RelayCommand]
    private void CancelClear() => IsClearConfirmVisible = false;

    [RelayCommand]
    private void ConfirmClear()
    {
        IsClearConfirmVisible = false;
        ErrorMessage = ResultMessage = string.Empty;
        try
        {
            ClearDataAction?.Invoke(DbPath);
            ResultMessage = "Všechny záznamy byly smazány.";
        }
        catch (Exception ex)
        {
            ErrorMessage = "Smazání selhalo: " + ex.Message;
            ReportError(ex, "Import.ConfirmClear");
        }
    }
}
