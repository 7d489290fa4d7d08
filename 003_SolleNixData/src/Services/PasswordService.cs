/*
 * Reads and writes password entries and their credentials through the EF Core context, passing
 * each credential's Heslo through the crypto service on the way in and out. Reads load entries
 * untracked with their credentials and decrypt them in memory. CreateAsync, UpdateAsync,
 * AddCredentialAsync and UpdateCredentialAsync encrypt the caller's object, save it, clear the
 * change tracker, then decrypt that same object so the caller keeps plaintext.
 * UpdateWithCredentialsAsync instead copies values onto freshly loaded tracked rows and encrypts
 * only those copies, leaving its argument untouched.
 */
using Microsoft.EntityFrameworkCore;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;

namespace SolleNix.Data.Services;

/// <summary>
/// Keeps credential passwords encrypted in the context and database, and hands callers entities
/// whose passwords are plaintext again after each read or write; a decrypted entity is never left
/// tracked.
/// </summary>
public class PasswordService : IPasswordService
{
    private readonly AppDbContext _db;
    private readonly ICryptoService _crypto;

    public PasswordService(AppDbContext db, ICryptoService crypto)
    {
        _db     = db;
        _crypto = crypto;
    }

    public Task<int> CountAsync()
        => _db.PasswordEntries.CountAsync();

    public async Task<List<PasswordEntry>> GetAllAsync()
    {
         // Untracked, so decrypting the loaded credentials in place cannot be picked up by a later
         // SaveChangesAsync on this context; newest Id comes first.
         List<PasswordEntry> list = await _db.PasswordEntries
            .AsNoTracking()
            .Include(x => x.Credentials)
            .OrderByDescending(x => x.Id)
            .ToListAsync();

        list.ForEach(DecryptEntry); 

        return list;
    }
    
    public async Task<PasswordEntry?> GetByIdAsync(int id)
    {
        PasswordEntry? q = await _db.PasswordEntries
            .AsNoTracking()
            .Include(x => x.Credentials)
            .FirstOrDefaultAsync(x => x.Id == id);
        // A missing id returns null without calling the crypto service.
        if (q != null) DecryptEntry(q);
        return q;
    }

    public async Task<PasswordEntry> CreateAsync(PasswordEntry entity)
    {
        // Only the entry is stamped here; credentials in the graph are encrypted but keep whatever
        // DatumVytvoreni they already carry.
        entity.DatumVytvoreni = DateTime.Now;
        EncryptEntry(entity);
        _db.PasswordEntries.Add(entity);
        await _db.SaveChangesAsync();
        // Clearing before decrypting detaches the entity, so restoring plaintext Heslo is not seen
        // as a change that a later save on this shared context would write.
        _db.ChangeTracker.Clear();
        DecryptEntry(entity); // zpět pro ViewModel
        return entity;
    }
    
    public async Task UpdateAsync(PasswordEntry entity)

    {
        entity.DatumUpravy = DateTime.Now;
        EncryptEntry(entity);
        // Update attaches the entry and its reachable credentials for saving; each credential's
        // Heslo is expected in plaintext on entry, since EncryptEntry above encrypts whatever
        // value it finds.
        _db.PasswordEntries.Update(entity);
        await _db.SaveChangesAsync();
        _db.ChangeTracker.Clear();
        DecryptEntry(entity); // zpět pro ViewModel
    }
    
    public async Task UpdateWithCredentialsAsync(PasswordEntry edited)
    {
        // Loaded tracked, so the plain assignments below are detected and saved in one
        // SaveChangesAsync; a missing id throws before anything changes.
        var e = await _db.PasswordEntries
            .Include(x => x.Credentials)
            .FirstOrDefaultAsync(x => x.Id == edited.Id)
            ?? throw new InvalidOperationException($"PasswordEntry id={edited.Id} nenalezen.");

        // Aktualizace základních polí
        e.Nazev = edited.Nazev;
        e.Kategorie = edited.Kategorie;
        e.WebUrl = edited.WebUrl;
        e.Poznamka = edited.Poznamka;
        e.Text = edited.Text;
        e.DatumUpravy = DateTime.Now;

        // Smazat credentials, které už neexistují
        HashSet<int> editedIds = edited.Credentials.Where(c => c.Id > 0).Select(c => c.Id).ToHashSet();
        // ToList takes a snapshot of the matches first, so the removals cannot disturb the
        // enumeration.
        foreach (PasswordCredential? toRemove in e.Credentials.Where(c => !editedIds.Contains(c.Id)).ToList())
            _db.PasswordCredentials.Remove(toRemove);

        // Aktualizovat / vložit credentials
        foreach (PasswordCredential editedCred in edited.Credentials)
        {
            // Id 0 marks a new credential; any other Id not found among this entry's loaded
            // credentials is skipped without error.
            if (editedCred.Id == 0)
            {
                // Nový záznam
                PasswordCredential newCred = new PasswordCredential
                {
                    PasswordEntryId = e.Id,
                    Popis           = editedCred.Popis,
                    Jmeno           = editedCred.Jmeno,
                    Heslo           = _crypto.Encrypt(editedCred.Heslo),
                    Email           = editedCred.Email,
                    Poznamka        = editedCred.Poznamka,
                    DatumVytvoreni  = DateTime.Now
                };
                _db.PasswordCredentials.Add(newCred);
            }
            else
            {
                // Existující záznam
                PasswordCredential? existing = e.Credentials.FirstOrDefault(c => c.Id == editedCred.Id);
                if (existing != null)
                {
                    existing.Popis    = editedCred.Popis;
                    existing.Jmeno    = editedCred.Jmeno;
                    // Heslo from the edited object is treated as plaintext and encrypted onto the
                    // tracked copy only, so the edited argument keeps its plaintext.
                    existing.Heslo    = _crypto.Encrypt(editedCred.Heslo);
                    existing.Email    = editedCred.Email;
                    existing.Poznamka = editedCred.Poznamka;
                }
            }
        }

        // The tracker is not cleared here; the tracked entry and credentials remain in the context
        // holding encrypted values.
        await _db.SaveChangesAsync();
    }
    
    public async Task DeleteAsync(int id)
    {
        // Credentials are included so the context tracks them as dependents when the entry is
        // removed.
        PasswordEntry c = await _db.PasswordEntries
            .Include(x => x.Credentials)
            .FirstOrDefaultAsync(x => x.Id == id)
            ?? throw new InvalidOperationException($"PasswordEntry id={id} nenalezen.");
        _db.PasswordEntries.Remove(c);
        await _db.SaveChangesAsync();
    }

    public async Task<List<PasswordEntry>> SearchAsync(string query)
    {
        // Both sides are lowered for case-insensitive matching: query "Mail" becomes "mail" and
        // matches a Nazev of "Gmail". A null query throws here; credential fields, Poznamka and
        // Text are not searched.
        string q = query.ToLower();
        List<PasswordEntry> list = await _db.PasswordEntries
            .AsNoTracking()
            .Include(x => x.Credentials)
            .Where(x => x.Nazev.ToLower().Contains(q)
                     || x.Kategorie.ToLower().Contains(q)
                     || x.WebUrl.ToLower().Contains(q))
            .OrderByDescending(x => x.Id)
            .ToListAsync();
        list.ForEach(DecryptEntry);
        return list;
    }
    
    // ---- Credentials ----

    public async Task<PasswordCredential> AddCredentialAsync(int passwordEntryId, PasswordCredential credential)
    {
        // The id argument overrides any PasswordEntryId already set on the credential.
        credential.PasswordEntryId = passwordEntryId;
        credential.DatumVytvoreni  = DateTime.Now;
        
        EncryptCredential(credential);
        
        _db.PasswordCredentials.Add(credential);
        await _db.SaveChangesAsync();
        _db.ChangeTracker.Clear();
        DecryptCredential(credential); // zpět pro ViewModel
        return credential;
    }

    public async Task UpdateCredentialAsync(PasswordCredential credential)
    {
        EncryptCredential(credential);
        _db.PasswordCredentials.Update(credential);
        await _db.SaveChangesAsync();
        _db.ChangeTracker.Clear();

        DecryptCredential(credential); // zpět pro ViewModel
    }

    public async Task DeleteCredentialAsync(int credentialId)
    {
        // FindAsync returns an already tracked instance when there is one, otherwise queries the
        // database; a missing id throws.
        PasswordCredential c = await _db.PasswordCredentials.FindAsync(credentialId)
            ?? throw new InvalidOperationException($"PasswordCredential id={credentialId} nenalezen.");
        _db.PasswordCredentials.Remove(c);
        await _db.SaveChangesAsync();
    }
    
    private void EncryptEntry(PasswordEntry entry)
    {
        // Credentials must be non-null for the foreach; an empty collection leaves the entry
        // unchanged.
        foreach (PasswordCredential cred in entry.Credentials)
            EncryptCredential(cred);
    }

    private void DecryptEntry(PasswordEntry entry)
    {
        foreach (PasswordCredential cred in entry.Credentials)
            DecryptCredential(cred);
    }

    /// <summary>
    /// Overwrites Heslo in place on the given object, so running it twice on one instance encrypts
    /// the value twice.
    /// </summary>
    private void EncryptCredential(PasswordCredential cred)
        => cred.Heslo = _crypto.Encrypt(cred.Heslo);

    private void DecryptCredential(PasswordCredential cred)
        => cred.Heslo = _crypto.Decrypt(cred.Heslo);
}
