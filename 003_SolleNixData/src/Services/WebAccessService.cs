/*
 * Stores web-access records through the EF Core context and converts four password fields between
 * plaintext for callers and ciphertext in the database. Reads load untracked rows and decrypt them
 * in memory. Create encrypts, saves, detaches and then decrypts the same object it returns. Update
 * copies the caller's values onto the tracked row and encrypts that row. Delete removes the row.
 * All of these methods share the context's change tracker.
 */
using Microsoft.EntityFrameworkCore;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;

namespace SolleNix.Data.Services;

/// <summary>
/// Keeps the four password fields encrypted in the database and hands callers plaintext; every read
/// and write path decrypts before returning, and a decrypted entity is never left tracked.
/// </summary>
public class WebAccessService : IWebAccessService
{
    private readonly AppDbContext _db;
    private readonly ICryptoService _crypto;

    public WebAccessService(AppDbContext db, ICryptoService crypto)
    {
        _db = db;
        _crypto = crypto;
    }

    public Task<int> CountAsync()
    {
        return _db.WebAccesses.CountAsync();
    }

    public async Task<List<WebAccess>> GetAllAsync()
    {
        // The rows are loaded untracked because DecryptFields changes them in place, and a tracked
        // row changed this way would be saved as plaintext by a later SaveChangesAsync.
        var list = await _db.WebAccesses.AsNoTracking().OrderByDescending(x => x.Id).ToListAsync();
        list.ForEach(DecryptFields);
        return list;
    }

    public async Task<WebAccess?> GetByIdAsync(int id)
    {
        var entity = await _db.WebAccesses.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id);
        if (entity != null) DecryptFields(entity);
        return entity;
    }

    public async Task<WebAccess> CreateAsync(WebAccess entity)
    {
        entity.DatumVytvoreni = DateTime.Now;
        EncryptFields(entity);
        _db.WebAccesses.Add(entity);
        await _db.SaveChangesAsync();
        // Clear detaches every entity in this context, not only the new one, so that decrypting it
        // on the next line cannot write plaintext on a later save.
        _db.ChangeTracker.Clear();
        DecryptFields(entity);
        return entity;
    }

    public async Task UpdateAsync(WebAccess entity)
    {
        // FindAsync returns a tracked instance, which may come from the change tracker without a
        // database query.
        var tracked = await _db.WebAccesses.FindAsync(entity.Id)
            ?? throw new InvalidOperationException($"WebAccess id={entity.Id} nenalezen.");

        // Only these properties are copied, so Id and DatumVytvoreni keep their stored values. The
        // caller's entity is not changed, and its password fields must hold plaintext.
        tracked.Web = entity.Web;
        tracked.KlientJmeno = entity.KlientJmeno;
        tracked.KlientTelefon = entity.KlientTelefon;
        tracked.CpWeb = entity.CpWeb;
        tracked.CpUzivatel = entity.CpUzivatel;
        tracked.CpHeslo = entity.CpHeslo;
        tracked.FtpServer = entity.FtpServer;
        tracked.FtpUzivatel = entity.FtpUzivatel;
        tracked.FtpHeslo = entity.FtpHeslo;
        tracked.FtpWeb = entity.FtpWeb;
        tracked.DbJmeno = entity.DbJmeno;
        tracked.DbHeslo = entity.DbHeslo;
        tracked.DbNazev = entity.DbNazev;
        tracked.DbServer = entity.DbServer;
        tracked.DbPhpMyAdmin = entity.DbPhpMyAdmin;
        tracked.CmsJmeno = entity.CmsJmeno;
        tracked.CmsHeslo = entity.CmsHeslo;
        tracked.CmsWeb = entity.CmsWeb;
        tracked.EmailPop = entity.EmailPop;
        tracked.EmailSmtp = entity.EmailSmtp;
        tracked.EmailImap = entity.EmailImap;
        tracked.DocasnaAdresa = entity.DocasnaAdresa;
        tracked.WebMailServer = entity.WebMailServer;
        tracked.TelefonHosting = entity.TelefonHosting;
        tracked.Poznamka = entity.Poznamka;
        tracked.Tagy = entity.Tagy;
        tracked.SectionsJson = entity.SectionsJson;
        tracked.DatumUpravy = DateTime.Now;

        // Encrypts the tracked copy only after all fields are copied, so plaintext from the caller
        // is what gets encrypted.
        EncryptFields(tracked);
        await _db.SaveChangesAsync();
    }

    public async Task DeleteAsync(int id)
    {
        var entity = await _db.WebAccesses.FindAsync(id)
            ?? throw new InvalidOperationException($"WebAccess id={id} nenalezen.");
        _db.WebAccesses.Remove(entity);
        await _db.SaveChangesAsync();
    }

    public async Task<List<WebAccess>> SearchAsync(string query)
    {
        // A null query throws here. Matching ignores case: "Shop" becomes "shop" and matches a Web
        // value of "MyShop.cz".
        var q = query.ToLower();
        var list = await _db.WebAccesses
            .AsNoTracking()
            .Where(x => x.Web.ToLower().Contains(q)
                     || x.KlientJmeno.ToLower().Contains(q)
                     || x.Tagy.ToLower().Contains(q))
            .OrderByDescending(x => x.Id)
            .ToListAsync();
        list.ForEach(DecryptFields);
        return list;
    }

    /// <summary>
    /// Encrypts in place, so calling it twice on one object would encrypt the ciphertext again.
    /// Each path here calls it exactly once, on plaintext.
    /// </summary>
    private void EncryptFields(WebAccess item)
    {
        item.CpHeslo = _crypto.Encrypt(item.CpHeslo);
        item.FtpHeslo = _crypto.Encrypt(item.FtpHeslo);
        item.DbHeslo = _crypto.Encrypt(item.DbHeslo);
        item.CmsHeslo = _crypto.Encrypt(item.CmsHeslo);
    }

    /// <summary>
    /// Reverses EncryptFields on the same four fields, in place.
    /// </summary>
    private void DecryptFields(WebAccess item)
    {
        item.CpHeslo = _crypto.Decrypt(item.CpHeslo);
        item.FtpHeslo = _crypto.Decrypt(item.FtpHeslo);
        item.DbHeslo = _crypto.Decrypt(item.DbHeslo);
        item.CmsHeslo = _crypto.Decrypt(item.CmsHeslo);
    }
}
