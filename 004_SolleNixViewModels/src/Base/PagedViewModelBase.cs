using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace SolleNix.ViewModels.Base;

/// <summary>
/// Base ViewModel for paginated list views. Provides pagination, counting, and delete confirmation UI state.
/// </summary>
public abstract partial class PagedViewModelBase : ViewModelBase
{
    [ObservableProperty] private int _currentPage = 1;
    [ObservableProperty] private int _totalPages = 1;
    [ObservableProperty] private int _pageSize = 50;
    [ObservableProperty] private int _totalCount;
    [ObservableProperty] private int _filteredCount;
    [ObservableProperty] private string _countInfo = string.Empty;
    [ObservableProperty] private bool _isDeleteConfirmVisible;
    [ObservableProperty] private string _deleteConfirmMessage = string.Empty;

    /// <summary>Updates pagination counters based on filtered and total counts.</summary>
    protected void UpdateCountInfo(int filtered, int total)
    {
        FilteredCount = filtered;
        TotalCount = total;
        // Never below 1, so an empty result still shows page 1 of 1; 120 filtered at 50 per page
        // gives 3 pages.
        TotalPages = Math.Max(1, (int)Math.Ceiling((double)filtered / PageSize));
        // Keeps the page in range when the filtered set shrinks; OnPageChanged is not called here.
        if (CurrentPage > TotalPages) CurrentPage = TotalPages;
        CountInfo = filtered == total ? $"{total} záznamů" : $"{filtered} z {total} záznamů";
    }

    [RelayCommand]
    private void FirstPage() { CurrentPage = 1; OnPageChanged(); }

    [RelayCommand]
    private void PreviousPage() { if (CurrentPage > 1) { CurrentPage--; OnPageChanged(); } }

    [RelayCommand]
    private void NextPage() { if (CurrentPage < TotalPages) { CurrentPage++; OnPageChanged(); } }

    [RelayCommand]
    private void LastPage() { CurrentPage = TotalPages; OnPageChanged(); }

    /// <summary>Override in derived class to reload data after page change.</summary>
    protected virtual void OnPageChanged() { }

    /// <summary>Shows the delete confirmation prompt.</summary>
    protected void ShowDeleteConfirm(string message)
    {
        DeleteConfirmMessage = message;
        IsDeleteConfirmVisible = true;
    }
}
