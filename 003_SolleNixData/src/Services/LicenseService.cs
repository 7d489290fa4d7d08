/*
 * Keeps a locally stored license row and an in-memory premium flag in step. LoadAsync reads the
 * stored row without contacting the server. ActivateAsync checks the email and key through the
 * verify client and then inserts or overwrites that row. VerifyOnlineAsync re-checks the stored
 * values and saves the outcome, and ClearAsync deletes every row. Each method that finishes
 * normally leaves Current and IsPremium matching what it read or wrote. Only the first row
 * returned is ever read, so the table is treated as holding a single license.
 */
using Microsoft.EntityFrameworkCore;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;

namespace SolleNix.Data.Services;

/// <summary>
/// Lokální cache licence. Při aktivaci se serverem ověří platnost.
/// </summary>
public class LicenseService : ILicenseService
{
    private readonly AppDbContext _db;
    private readonly ILicenseVerifyClient _verifyClient;
    /// <summary>
    /// This is a backing field, so the setter can compare the old value with the new one before
    /// raising PremiumChanged.
    /// </summary>
    private bool _isPremium;

    public LicenseInfo? Current { get; private set; }

    public bool IsPremium
    {
        get => _isPremium;
        private set
        {
            // Subscribers hear only real transitions; a repeated successful VerifyOnlineAsync
            // raises no event.
            if (_isPremium == value) return;
            _isPremium = value;
            PremiumChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler? PremiumChanged;

    public LicenseService(AppDbContext db, ILicenseVerifyClient verifyClient)
    {
        _db = db;
        _verifyClient = verifyClient;
    }

    public async Task LoadAsync()
    {
        // With no ordering, "first" means whichever row the database returns. The entity is
        // detached, so later methods query again with tracking before they change anything.
        Current = await _db.Licenses.AsNoTracking().FirstOrDefaultAsync();
        // The premium flag trusts the stored IsValid flag; no online check happens here.
        IsPremium = Current != null && Current.IsValid;
    }

    public async Task<(bool ok, string? error)> ActivateAsync(string email, string key)
    {
        // Blank input is rejected before the server is called, so an empty key never reaches the
        // verify client.
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(key))
            return (false, "Vyplňte email i licenční klíč.");

        var result = await _verifyClient.VerifyAsync(email.Trim(), key.Trim());
        if (!result.Valid)
            return (false, result.Error ?? "Licenční klíč není platný.");

        var now = DateTime.Now;
        // This query is tracked, so the property changes in the else branch are saved. Reusing the
        // row keeps a single license instead of adding a second one.
        var existing = await _db.Licenses.FirstOrDefaultAsync();
        if (existing == null)
        {
            existing = new LicenseInfo
            {
                Email = email.Trim(),
                LicenseKey = key.Trim(),
                ActivatedAt = now,
                LastVerifiedAt = now,
                IsValid = true
            };
            _db.Licenses.Add(existing);
        }
        else
        {
            existing.Email = email.Trim();
            existing.LicenseKey = key.Trim();
            existing.ActivatedAt = now;
            existing.LastVerifiedAt = now;
            existing.IsValid = true;
        }
        // The row is saved before Current and IsPremium change, so an exception from the save
        // leaves the in-memory state as it was.
        await _db.SaveChangesAsync();

        Current = existing;
        IsPremium = true;
        return (true, null);
    }

    public async Task<bool> VerifyOnlineAsync()
    {
        var cur = await _db.Licenses.FirstOrDefaultAsync();
        if (cur == null)
        {
            Current = null;
            IsPremium = false;
            return false;
        }

        // The server checks the stored email and key, not new input.
        var result = await _verifyClient.VerifyAsync(cur.Email, cur.LicenseKey);

        // A negative result is saved as well, so a later LoadAsync also reports non-premium.
        cur.IsValid = result.Valid;
        cur.LastVerifiedAt = DateTime.Now;
        await _db.SaveChangesAsync();

        Current = cur;
        IsPremium = cur.IsValid;
        return cur.IsValid;
    }

    public async Task ClearAsync()
    {
        var all = await _db.Licenses.ToListAsync();
        // The save is skipped when there is nothing to delete, but the in-memory state is cleared
        // in both cases.
        if (all.Count > 0)
        {
            _db.Licenses.RemoveRange(all);
            await _db.SaveChangesAsync();
        }
        Current = null;
        IsPremium = false;
    }
}
