/*
 * Manages recurring payments through the EF Core context, keeping the Heslo column encrypted with
 * the crypto service. Reads load untracked rows and decrypt them in memory, and CreateAsync
 * encrypts, saves, clears the tracker and decrypts the caller's object. UpdateAsync copies the
 * caller's values onto the tracked row and encrypts only that copy, so the argument stays
 * plaintext. Both list methods put dated payments first, ordered by date.
 */
using Microsoft.EntityFrameworkCore;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;

namespace SolleNix.Data.Services;

/// <summary>
/// Stores the payment password encrypted and returns entities with it decrypted after each read or
/// write; a decrypted entity is never left tracked.
/// </summary>
public class RecurringPaymentService : IRecurringPaymentService
{
    private readonly AppDbContext _db;
    private readonly ICryptoService _crypto;

    public RecurringPaymentService(AppDbContext db, ICryptoService crypto)
    {
        _db     = db;
        _crypto = crypto;
    }

    public Task<int> CountAsync()
        => _db.RecurringPayments.CountAsync();

    public async Task<List<RecurringPayment>> GetAllAsync()
    {
        // False sorts before true, so rows with a DatumPlatby come first, earliest first, then
        // undated rows; ties go newest Id first. Example: payments dated the 5th, undated, and the
        // 1st list as 1st, 5th, undated.
        List<RecurringPayment> list = await _db.RecurringPayments
            .AsNoTracking()
            .OrderBy(x => x.DatumPlatby == null)
            .ThenBy(x => x.DatumPlatby)
            .ThenByDescending(x => x.Id)
            .ToListAsync();
        list.ForEach(DecryptEntity);
        return list;
    }

    public async Task<RecurringPayment?> GetByIdAsync(int id)
    {
        RecurringPayment? e = await _db.RecurringPayments.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id);
        if (e != null) DecryptEntity(e);
        return e;
    }

    public async Task<RecurringPayment> CreateAsync(RecurringPayment entity)
    {
        entity.DatumVytvoreni = DateTime.Now;
        EncryptEntity(entity);
        _db.RecurringPayments.Add(entity);
        await _db.SaveChangesAsync();
        // Detaching before decrypting keeps the restored plaintext from being written by a later
        // SaveChangesAsync on the shared context.
        _db.ChangeTracker.Clear();
        DecryptEntity(entity);
        return entity;
    }

    public async Task UpdateAsync(RecurringPayment entity)
    {
        // FindAsync yields a tracked instance, so the plain assignments below are saved; a missing
        // id throws before any change.
        RecurringPayment? db = await _db.RecurringPayments.FindAsync(entity.Id);
        if (db == null) throw new InvalidOperationException($"RecurringPayment id={entity.Id} nenalezen.");

        // Every editable field is copied, but DatumVytvoreni is not, so the stored creation time
        // survives the update.
        db.Nazev               = entity.Nazev;
        db.Sluzba              = entity.Sluzba;
        db.Kategorie           = entity.Kategorie;
        db.Poskytovatel        = entity.Poskytovatel;
        db.WebUrl              = entity.WebUrl;
        db.SpravaUrl           = entity.SpravaUrl;
        db.Login               = entity.Login;
        // The argument's Heslo is expected in plaintext; only the tracked copy is encrypted, and
        // it stays tracked with the encrypted value after saving.
        db.Heslo               = _crypto.Encrypt(entity.Heslo);
        db.Castka              = entity.Castka;
        db.Mena                = entity.Mena;
        db.Perioda             = entity.Perioda;
        db.ZpusobPlatby        = entity.ZpusobPlatby;
        db.CisloUctu           = entity.CisloUctu;
        db.VariabilniSymbol    = entity.VariabilniSymbol;
        db.DatumPlatby         = entity.DatumPlatby;
        db.ZacatekPlatnosti    = entity.ZacatekPlatnosti;
        db.KonecPlatnosti      = entity.KonecPlatnosti;
        db.AutomatickeObnoveni = entity.AutomatickeObnoveni;
        db.UpozorneniDnuPredem = entity.UpozorneniDnuPredem;
        db.Poznamka            = entity.Poznamka;
        db.Tagy                = entity.Tagy;
        db.Aktivni             = entity.Aktivni;
        db.DatumUpravy         = DateTime.Now;

        await _db.SaveChangesAsync();
    }

    public async Task DeleteAsync(int id)
    {
        RecurringPayment? c = await _db.RecurringPayments.FindAsync(id)
            ?? throw new InvalidOperationException($"RecurringPayment id={id} nenalezen.");
        _db.RecurringPayments.Remove(c);
        await _db.SaveChangesAsync();
    }

    
    public async Task<List<RecurringPayment>> SearchAsync(string query)
    {
        // Case-insensitive match across seven text columns; Poznamka, CisloUctu and Heslo are not
        // searched. A null query throws at ToLower.
        string q = query.ToLower();
        List<RecurringPayment> list = await _db.RecurringPayments
            .AsNoTracking()
            .Where(x => x.Nazev.ToLower().Contains(q)
                     || x.Sluzba.ToLower().Contains(q)
                     || x.Kategorie.ToLower().Contains(q)
                     || x.Poskytovatel.ToLower().Contains(q)
                     || x.WebUrl.ToLower().Contains(q)
                     || x.Login.ToLower().Contains(q)
                     || x.Tagy.ToLower().Contains(q))
            .OrderBy(x => x.DatumPlatby == null)
            .ThenBy(x => x.DatumPlatby)
            .ThenByDescending(x => x.Id)
            .ToListAsync();
        list.ForEach(DecryptEntity);
        return list;
    }
    
    /// <summary>
    /// Both replace Heslo on the given object in place, which is why CreateAsync can hand back the
    /// very instance it saved, now in plaintext.
    /// </summary>
    private void EncryptEntity(RecurringPayment e) => e.Heslo = _crypto.Encrypt(e.Heslo);
    private void DecryptEntity(RecurringPayment e) => e.Heslo = _crypto.Decrypt(e.Heslo);
}
