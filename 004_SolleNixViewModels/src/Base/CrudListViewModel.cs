using System.Collections.ObjectModel;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace SolleNix.ViewModels.Base;

/// <summary>
/// Base ViewModel para telas CRUD com:
///
///  - Listagem paginada com busca
///  - Add / Edit / Delete com confirmacao por popup embutido na mesma janela
///  - Estados: IsEditing (form ativo) | IsNew (criando vs editando)
///  - EditItem: clone do item a ser editado (cancel descarta alteracoes)
///  - SelectedItem: item da listagem selecionado
///  - Hotkeys via host: NewItemCommand, EditSelectedCommand, DeleteItemCommand, SaveCommand
///  - EscapeCommand fecha popup de exclusao se aberto, ou cancela edicao
///
/// Subclasses implementam GetTotalCountAsync, GetAllAsync, SearchAsync,
/// CreateAsync, UpdateAsync, DeleteAsync, GetId, CreateNew, CloneForEdit,
/// GetDeleteMessage.
/// </summary>
public abstract partial class CrudListViewModel<TEntity> : PagedViewModelBase
    where TEntity : class
{
    [ObservableProperty] private ObservableCollection<TEntity> _items = new();
    [ObservableProperty] private TEntity? _selectedItem;
    [ObservableProperty] private string _searchText = string.Empty;

    // Form de criacao/edicao
    [ObservableProperty] private bool _isEditing;
    [ObservableProperty] private bool _isNew;
    [ObservableProperty] private TEntity? _editItem;

    private List<TEntity> _filteredItems = new();
    private int _loadVersion;

    // ----------------------------------------------------------------
    // Subclass contract
    // ----------------------------------------------------------------
    protected abstract Task<int> GetTotalCountAsync();
    protected abstract Task<List<TEntity>> GetAllAsync();
    protected abstract Task<List<TEntity>> SearchAsync(string query);
    protected abstract Task CreateAsync(TEntity entity);
    protected abstract Task UpdateAsync(TEntity entity);
    protected abstract Task DeleteAsync(int id);
    protected abstract int GetId(TEntity entity);
    protected abstract string GetDeleteMessage(TEntity entity);

    /// <summary>Cria uma nova entidade vazia para o form de cadastro.</summary>
    protected abstract TEntity CreateNew();

    /// <summary>Cria um clone da entidade original para editar sem afetar o resto da tela.</summary>
    protected abstract TEntity CloneForEdit(TEntity source);

    private static readonly MethodInfo MemberwiseCloneMethod =
        typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic)!;

    /// <summary>Copia membro a membro para CloneForEdit; colecoes e navegacoes continuam compartilhadas.</summary>
    protected static T ShallowCopy<T>(T source) where T : class => (T)MemberwiseCloneMethod.Invoke(source, null)!;

    // ----------------------------------------------------------------
    // PagedViewModelBase lifecycle
    // ----------------------------------------------------------------
    public override Task InitializeAsync() => LoadDataAsync();

    /// <summary>Hook para subclasses processarem os items depois de carregados (ex.: marcar IsExpanded no primeiro).</summary>
    protected virtual void OnAfterLoad(List<TEntity> items) { }

    /// <summary>Carrega TODOS os dados em memoria e aplica paginacao na UI.</summary>
    protected async Task LoadDataAsync()
    {
        int version = ++_loadVersion;
        IsLoading = true;
        try
        {
            // The total ignores the search, while the filtered count below reflects it. Both go to
            // UpdateCountInfo.
            var total = await GetTotalCountAsync();
            List<TEntity> all;
            if (string.IsNullOrWhiteSpace(SearchText))
                all = await GetAllAsync();
            else
                all = await SearchAsync(SearchText);
            // A newer load started while this one waited, so these results are stale.
            if (version != _loadVersion) return;

            _filteredItems = all;
            // Every load, including those after save, delete or a search change, returns to the
            // first page.
            CurrentPage = 1;

            UpdateCountInfo(_filteredItems.Count, total);
            ApplyPage();

            // Subclasses get the whole filtered list, not just the visible page.
            OnAfterLoad(_filteredItems);
            ErrorMessage = string.Empty;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            ReportError(ex, "CrudList.LoadDataAsync");
        }
        finally
        {
            IsLoading = false;
        }
    }

    private void ApplyPage()
    {
        // Example: page 3 with PageSize 20 skips 40 and shows items 41 to 60. A page past the end
        // yields an empty list.
        var page = _filteredItems.Skip((CurrentPage - 1) * PageSize).Take(PageSize);
        Items = new ObservableCollection<TEntity>(page);
    }

    protected override void OnPageChanged() => ApplyPage();

    /// <summary>
    /// Every text change starts a reload without awaiting it. LoadDataAsync catches its own errors,
    /// so none are lost by discarding the task, and only the latest reload fills the list.
    /// </summary>
    partial void OnSearchTextChanged(string value) => _ = LoadDataAsync();

    // ----------------------------------------------------------------
    // Comandos de busca
    // ----------------------------------------------------------------
    [RelayCommand]
    private async Task Search() => await LoadDataAsync();

    [RelayCommand]
    private void ClearSearch()
    {
        // This triggers a reload only if the text actually changes. The call below also covers
        // text that was already empty.
        SearchText = string.Empty;
        _ = LoadDataAsync();
    }

    // ----------------------------------------------------------------
    // CRUD: New / Edit / Delete
    // ----------------------------------------------------------------
    [RelayCommand]
    private void NewItem()
    {
        SelectedItem = null; // evita selecionar item anterior apos save
        IsNew = true;
        IsEditing = true;
        EditItem = CreateNew();
    }

    [RelayCommand]
    private void EditSelected()
    {
        if (SelectedItem == null) return;
        IsNew = false;
        IsEditing = true;
        // Edits go to a clone, so cancelling just drops it and the list rows stay untouched.
        EditItem = CloneForEdit(SelectedItem);
    }

    [RelayCommand]
    private void DeleteItem()
    {
        if (SelectedItem == null) return;
        ShowDeleteConfirm(GetDeleteMessage(SelectedItem));
    }

    [RelayCommand]
    private async Task ConfirmDelete()
    {
        // The prompt closes first, so it is hidden even when nothing is selected or the delete
        // fails.
        IsDeleteConfirmVisible = false;
        if (SelectedItem == null) return;
        try
        {
            // Uses the selection at confirm time, not the one when the prompt opened.
            await DeleteAsync(GetId(SelectedItem));
            SelectedItem = null;
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            ReportError(ex, "CrudList.ConfirmDelete");
        }
    }

    [RelayCommand]
    private void CancelDelete() => IsDeleteConfirmVisible = false;

    [RelayCommand]
    private async Task Save()
    {
        if (EditItem == null) return;
        try
        {
            IsLoading = true;
            ErrorMessage = string.Empty;

            if (IsNew)
                await CreateAsync(EditItem);
            else
                await UpdateAsync(EditItem);

            // Read the id before EditItem is cleared below. For a new record it is only above zero
            // if CreateAsync stored the generated id on EditItem; otherwise nothing is reselected.
            var savedId = GetId(EditItem);

            IsEditing = false;
            EditItem = null;
            // The reload resets to page 1, so the saved item is reselected only if it lands on the
            // first page of the current search results.
            await LoadDataAsync();

            // Seleciona o item salvo (se ele estiver na pagina atual carregada)
            if (savedId > 0)
            {
                var saved = Items.FirstOrDefault(x => GetId(x) == savedId);
                if (saved != null)
                    SelectedItem = saved;
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            ReportError(ex, "CrudList.Save");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void CancelEdit()
    {
        IsEditing = false;
        EditItem = null;
        ErrorMessage = string.Empty;
    }

    [RelayCommand]
    private void Escape()
    {
        // An open delete prompt takes priority; one Escape closes only the prompt and leaves any
        // edit open.
        if (IsDeleteConfirmVisible)
        {
            IsDeleteConfirmVisible = false;
            return;
        }
        if (IsEditing)
        {
            IsEditing = false;
            EditItem = null;
            ErrorMessage = string.Empty;
        }
    }
}
