/*
 * Stores settings as key/value rows in AppSettings matched on Klic, with boolean helpers that
 * encode values as "1" and "0".
 */
using Microsoft.EntityFrameworkCore;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;

namespace SolleNix.Data.Services;

public class SettingsService : ISettingsService
{
    private readonly AppDbContext _db;
    public SettingsService(AppDbContext db) { _db = db; }

    public async Task<string> GetAsync(string key, string defaultValue = "")
    {
        var row = await _db.AppSettings.FirstOrDefaultAsync(s => s.Klic == key);
        return row?.Hodnota ?? defaultValue;
    }

    public async Task SetAsync(string key, string value)
    {
        var row = await _db.AppSettings.FirstOrDefaultAsync(s => s.Klic == key);
        // Updates the existing row or inserts a new one, so writing a key twice changes its row
        // instead of adding another.
        if (row != null) row.Hodnota = value;
        else _db.AppSettings.Add(new AppSettings { Klic = key, Hodnota = value });
        await _db.SaveChangesAsync();
    }

    public async Task<bool> GetBoolAsync(string key, bool defaultValue = false)
    {
        var val = await GetAsync(key);
        // A missing or empty value yields the default; any text other than "1", such as "true",
        // reads as false.
        return string.IsNullOrEmpty(val) ? defaultValue : val == "1";
    }

    public async Task SetBoolAsync(string key, bool value) =>
        await SetAsync(key, value ? "1" : "0");
}
