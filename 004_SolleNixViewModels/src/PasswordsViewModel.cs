/*
 * Adapts the generic CRUD list to password entries, whose form needs a second editable list.
 * CreateNew and CloneForEdit fill EditCredentials alongside the entity they return; CreateAsync
 * and UpdateAsync write that list back onto the entity before handing it to the service, and
 * updates go through the call that also saves credentials. The remaining overrides pass straight
 * to IPasswordService.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;
using SolleNix.ViewModels.Base;

namespace SolleNix.ViewModels;

/// <summary>
/// Password entries; the form edits the entry together with its credentials, which are handed to
/// the service on save.
/// </summary>
public partial class PasswordsViewModel : CrudListViewModel<PasswordEntry>
{
    private readonly IPasswordService _service;

    /// <summary>The credentials of the entry in the form; rows are added and removed here.</summary>
    [ObservableProperty] private ObservableCollection<PasswordCredential> _editCredentials = new();

    public PasswordsViewModel(IPasswordService service)
    {
        _service = service;
    }

    protected override Task<int> GetTotalCountAsync() => _service.CountAsync();
    protected override Task<List<PasswordEntry>> GetAllAsync() => _service.GetAllAsync();
    protected override Task<List<PasswordEntry>> SearchAsync(string query) => _service.SearchAsync(query);
    protected override Task DeleteAsync(int id) => _service.DeleteAsync(id);
    protected override int GetId(PasswordEntry entity) => entity.Id;

    protected override string GetDeleteMessage(PasswordEntry entity) =>
        $"Opravdu smazat záznam „{entity.Nazev}“ i s jeho přihlašovacími údaji?";

    protected override Task CreateAsync(PasswordEntry entity)
    {
        // The list replaces Credentials as a whole, so rows removed in the form are absent from
        // what the service receives.
        entity.Credentials = EditCredentials.ToList();
        return _service.CreateAsync(entity);
    }

    protected override Task UpdateAsync(PasswordEntry entity)
    {
        entity.Credentials = EditCredentials.ToList();
        return _service.UpdateWithCredentialsAsync(entity);
    }

    protected override PasswordEntry CreateNew()
    {
        // A new entry starts with one empty login row for the form to fill.
        EditCredentials = new() { new PasswordCredential() };
        return new PasswordEntry();
    }

    protected override PasswordEntry CloneForEdit(PasswordEntry source)
    {
        // The entry and each credential go through ShallowCopy, so the form binds to the returned
        // objects rather than to those in the list.
        EditCredentials = new(source.Credentials.Select(c => ShallowCopy(c)));
        return ShallowCopy(source);
    }

    [RelayCommand]
    private void AddCredential() => EditCredentials.Add(new PasswordCredential());

    [RelayCommand]
    private void RemoveCredential(PasswordCredential credential) => EditCredentials.Remove(credential);

    [RelayCommand]
    private void CopyPassword(PasswordCredential credential)
    {
        // Copies Heslo as it is held on the credential, with no decryption here; if no
        // ClipboardCallback is set, the toast still shows.
        ClipboardCallback?.Invoke(credential.Heslo);
        ShowToast("Heslo zkopírováno do schránky.");
    }
}
