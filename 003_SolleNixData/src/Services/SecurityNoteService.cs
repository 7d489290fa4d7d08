/*
 * Reads and writes SecurityNote rows through the injected AppDbContext and lists them newest first
 * by descending Id. Each write saves at once; update and delete load the row by key first and
 * throw InvalidOperationException when it does not exist.
 */
using Microsoft.EntityFrameworkCore;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;

namespace SolleNix.Data.Services;

public class SecurityNoteService : ISecurityNoteService
{
    private readonly AppDbContext _db;
    public SecurityNoteService(AppDbContext db) { _db = db; }

    public Task<int> CountAsync() => _db.SecurityNotes.CountAsync();
    public async Task<List<SecurityNote>> GetAllAsync() =>
        await _db.SecurityNotes.OrderByDescending(x => x.Id).ToListAsync();
    public async Task<SecurityNote?> GetByIdAsync(int id) => await _db.SecurityNotes.FindAsync(id);

    public async Task<SecurityNote> CreateAsync(SecurityNote entity)
    {
        // The creation time is always set here in local time, overwriting any value the caller
        // passed.
        entity.DatumVytvoreni = DateTime.Now;
        _db.SecurityNotes.Add(entity);
        await _db.SaveChangesAsync();
        return entity;
    }

    public async Task UpdateAsync(SecurityNote entity)
    {
        var db = await _db.SecurityNotes.FindAsync(entity.Id)
                 ?? throw new InvalidOperationException($"SecurityNote id={entity.Id} nenalezen.");
        // Only these fields are copied onto the tracked row, so Id and DatumVytvoreni keep their
        // stored values.
        db.Nazev        = entity.Nazev;
        db.Typ          = entity.Typ;
        db.Obsah        = entity.Obsah;
        db.SluzbaUrl    = entity.SluzbaUrl;
        db.Poznamka     = entity.Poznamka;
        db.DatumUpravy  = DateTime.Now;
        await _db.SaveChangesAsync();
    }

    public async Task DeleteAsync(int id)
    {
        var c = await _db.SecurityNotes.FindAsync(id)
                ?? throw new InvalidOperationException($"SecurityNote id={id} nenalezen.");
        _db.SecurityNotes.Remove(c);
        await _db.SaveChangesAsync();
    }

    public async Task<List<SecurityNote>> SearchAsync(string query)
    {
        // Both sides are lowercased so matching ignores case, e.g. "VPN" finds a note titled "vpn
        // klient"; an empty query matches every note.
        var q = query.ToLower();
        return await _db.SecurityNotes
            .Where(x => x.Nazev.ToLower().Contains(q) || x.Obsah.ToLower().Contains(q))
            .OrderByDescending(x => x.Id).ToListAsync();
    }
}
