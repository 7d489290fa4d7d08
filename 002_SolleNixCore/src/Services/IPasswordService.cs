using SolleNix.Core.Entities;

namespace SolleNix.Core.Services;

/// <summary>
/// An entry owns several credentials, which can be edited one by one or replaced all at once.
/// </summary>
public interface IPasswordService
{
    Task<int> CountAsync();
    Task<List<PasswordEntry>> GetAllAsync();
    Task<PasswordEntry?> GetByIdAsync(int id);
    Task<PasswordEntry> CreateAsync(PasswordEntry entity);
    Task UpdateAsync(PasswordEntry entity);

    /// <summary>
    /// Bulk replace of parent fields + credentials in a single transaction.
    /// Use when the editor returns an entry with new/edited/deleted credentials.
    /// </summary>
    Task UpdateWithCredentialsAsync(PasswordEntry editedEntity);

    Task DeleteAsync(int id);
    Task<List<PasswordEntry>> SearchAsync(string query);

    /// <summary>
    /// Přidá nový login k existujícímu záznamu. Šífruje heslo a vrátí plný PasswordCredential.
    /// </summary>
    Task<PasswordCredential> AddCredentialAsync(int passwordEntryId, PasswordCredential credential);

    /// <summary>
    /// Upraví existující credential (name, login, heslo).
    /// </summary>
    Task UpdateCredentialAsync(PasswordCredential credential);

    /// <summary>
    /// Smaže jeden login.
    /// </summary>
    Task DeleteCredentialAsync(int credentialId);
}
