/*
 * Manages application users through IAuthService on top of the CrudListViewModel flow. The count
 * and search both load the full user list and work on it in memory. Deleting deactivates the
 * account, so it stays in the list. NewPassword is shared: saving a new user takes its password
 * from it, ResetPassword sets it for the selected user, and ChangePassword uses it together with
 * OldPassword.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;
using SolleNix.ViewModels.Base;

namespace SolleNix.ViewModels;

/// <summary>
/// The application's users. Delete deactivates the account; NewPassword serves the new user, the
/// reset and the change of the selected user's password.
/// </summary>
public partial class UserManagementViewModel : CrudListViewModel<Uzivatel>
{
    private readonly IAuthService _auth;

    [ObservableProperty] private string _newPassword = string.Empty;
    [ObservableProperty] private string _oldPassword = string.Empty;

    public UserManagementViewModel(IAuthService auth)
    {
        _auth = auth;
    }

    /// <summary>
    /// The count is taken from the full list loaded through the service.
    /// </summary>
    protected override async Task<int> GetTotalCountAsync() => (await _auth.GetAllUsersAsync()).Count;
    protected override Task<List<Uzivatel>> GetAllAsync() => _auth.GetAllUsersAsync();

    /// <summary>
    /// Login, full name and e-mail are joined with spaces and matched case-insensitively; for
    /// example, the query "EVA" matches the login "eva".
    /// </summary>
    protected override async Task<List<Uzivatel>> SearchAsync(string query) =>
        (await _auth.GetAllUsersAsync())
            .Where(u => $"{u.Login} {u.CeleJmeno} {u.Email}".Contains(query, StringComparison.OrdinalIgnoreCase))
            .ToList();

    protected override async Task CreateAsync(Uzivatel entity)
    {
        // The Id from registration is copied onto the form entity so that the following update
        // targets the new row.
        entity.Id = (await _auth.RegisterAsync(entity.Jmeno, entity.Prijmeni, entity.Login, NewPassword)).Id;
        // RegisterAsync takes no e-mail; the profile update stores the rest of the form.
        await _auth.UpdateUserAsync(entity);
        // Cleared after a successful save so the password does not carry over to the next user.
        NewPassword = string.Empty;
    }

    protected override Task UpdateAsync(Uzivatel entity) => _auth.UpdateUserAsync(entity);
    /// <summary>
    /// Deactivation instead of removal; the account can no longer sign in.
    /// </summary>
    protected override Task DeleteAsync(int id) => _auth.DeactivateUserAsync(id);
    protected override int GetId(Uzivatel entity) => entity.Id;

    protected override string GetDeleteMessage(Uzivatel entity) =>
        $"Deaktivovat uživatele {entity.CeleJmeno} ({entity.Login})? Účet se už nebude moci přihlásit.";

    protected override Uzivatel CreateNew() => new();
    protected override Uzivatel CloneForEdit(Uzivatel source) => ShallowCopy(source);

    [RelayCommand]
    private async Task ResetPassword()
    {
        if (SelectedItem == null) return;
        // A reset needs no old password, unlike ChangePassword.
        await _auth.ResetPasswordAsync(SelectedItem.Id, NewPassword);
        NewPassword = string.Empty;
        ShowToast("Heslo bylo nastaveno.");
    }

    [RelayCommand]
    private async Task ChangePassword()
    {
        if (SelectedItem == null) return;
        // The service checks the old password; on a mismatch its error goes to ErrorMessage and
        // the fields keep their values.
        var (ok, error) = await _auth.ChangePasswordAsync(SelectedItem.Id, OldPassword, NewPassword);
        ErrorMessage = error ?? string.Empty;
        if (!ok) return;
        // Both password fields are cleared only after a successful change.
        OldPassword = NewPassword = string.Empty;
        ShowToast("Heslo bylo změněno.");
    }
}
