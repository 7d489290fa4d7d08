/*
 * Makes zipped copies of the application's SQLite database in a per-user backups folder, lists
 * them, restores one over the live database file and prunes old ones. A backup first runs a WAL
 * checkpoint through a scoped AppDbContext. It then copies the database with SQLite's online
 * backup into a temp file, zips that through a .tmp file under a fixed entry name, and finally
 * rotates. A restore first takes a pre-restore backup, with _restoringPath marking the archive
 * being read so that rotation keeps it. It then releases pooled connections, removes the -wal and
 * -shm files and copies the extracted database over the main file. Listing, auto-backup and
 * rotation all rely on file LastWriteTime and on the reason encoded in the file name.
 */
using System.IO;
using System.IO.Compression;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SolleNix.Core.Models;
using SolleNix.Core.Services;
using SolleNix.Data;

namespace SolleNix.App.Services;

/// <summary>
/// Production záložní služba pro samostatnou instalaci:
/// umístění záloh (typicky %LocalAppData%\SolleNix\backups), online SQLite backup,
/// zip-komprese, auto-backup při startu (jen pokud chybí za posledních 24 hod) a
/// rotace záloh.
/// </summary>
public class SqliteBackupService : IBackupService
{
    /// <summary>
    /// The prefix both names new archives and filters the listing, so zip files without it are
    /// never listed, rotated or auto-detected.
    /// </summary>
    private const string BackupFilePrefix = "heslar-backup-";
    /// <summary>
    /// Serves as the main database's file name beside the executable and as the entry name inside
    /// each archive, which restore looks up first.
    /// </summary>
    private const string EntryName = "SolleNix.db";
    private const int DefaultRotationKeep = 10;
    private const int AutoBackupIntervalHours = 24;

    private readonly IServiceProvider _services;
    // The archive a restore is reading, which the rotation of its pre-restore backup must keep.
    private string? _restoringPath;

    public SqliteBackupService(IServiceProvider services)
    {
        _services = services;
    }

    /// <summary>
    /// Each read recomputes the folder: it tries LocalApplicationData\SolleNix\backups, swallowing
    /// errors, and falls back to the temp folder only if that folder still doesn't exist; a failure
    /// creating the fallback is not caught.
    /// </summary>
    public static string BackupsDir
    {
        get
        {
            string dir = Path.Combine(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolleNix"),
                "backups");
            try
            {
                Directory.CreateDirectory(dir);
            }
            catch
            {
            }
            if (!Directory.Exists(dir))
            {
                dir = Path.Combine(Path.GetTempPath(), "SolleNix", "backups");
                Directory.CreateDirectory(dir);
            }
            return dir;
        }
    }

    public static string MainDbPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, EntryName);

    public async Task<string> CreateBackupAsync(string reason = "manual", CancellationToken ct = default)
    {
        // CheckpointWalAsync swallows every error, so a failed checkpoint never stops the backup.
        await CheckpointWalAsync(ct);

        string sourcePath = MainDbPath;
        if (!File.Exists(sourcePath))
            throw new InvalidOperationException("Hlavní DB neexistuje: " + sourcePath);

        string slug = SanitizeReason(reason);
        // The stamp has four dash-separated fields (yyyy, MM, dd, HHmmss); ExtractReason depends
        // on that count to find the slug.
        string stamp = DateTime.Now.ToString("yyyy-MM-dd-HHmmss");
        string fileName = $"{BackupFilePrefix}{stamp}-{slug}.zip";
        string dest = Path.Combine(BackupsDir, fileName);

        // A GUID-named snapshot in the temp folder keeps concurrent backups apart; the finally
        // below removes it whether zipping succeeds or not.
        string snapshotPath = Path.Combine(Path.GetTempPath(), $"heslar-snapshot-{Guid.NewGuid():N}.db");
        try
        {
            await BackupDatabaseAsync(sourcePath, snapshotPath, ct);

            // Writing to .tmp and then moving means dest only ever appears as a complete archive;
            // a same-second backup with the same reason replaces the earlier file.
            string tmpZip = dest + ".tmp";
            try
            {
                using (var zip = ZipFile.Open(tmpZip, ZipArchiveMode.Create))
                {
                    zip.CreateEntryFromFile(snapshotPath, EntryName, CompressionLevel.Optimal);
                }
                if (File.Exists(dest)) File.Delete(dest);
                File.Move(tmpZip, dest);
            }
            catch
            {
                if (File.Exists(tmpZip))
                {
                    try { File.Delete(tmpZip); } catch { }
                }
                throw;
            }
        }
        finally
        {
            if (File.Exists(snapshotPath))
            {
                try { File.Delete(snapshotPath); } catch { }
            }
        }

        // This prunes after every successful backup, including pre-restore ones, keeping what
        // BackupRetentionPolicy selects for today and the archive being restored.
        await ApplyRotationAsync(DefaultRotationKeep);
        return dest;
    }

    private static async Task BackupDatabaseAsync(string sourcePath, string destPath, CancellationToken ct)
    {
        // Pooling is off on the destination so its file handle is freed on close, letting the
        // snapshot be zipped and deleted right after.
        using (var src = new SqliteConnection($"Data Source={sourcePath};Mode=ReadOnly"))
        using (var dst = new SqliteConnection($"Data Source={destPath};Pooling=False"))
        {
            await src.OpenAsync(ct);
            await dst.OpenAsync(ct);
            src.BackupDatabase(dst);
            dst.Close();
            src.Close();
        }
        // Clears pooled handles left by the read-only source connection.
        SqliteConnection.ClearAllPools();
    }

    public Task<List<BackupInfo>> ListBackupsAsync()
    {
        string dir = BackupsDir;
        if (!Directory.Exists(dir)) return Task.FromResult(new List<BackupInfo>());

        // Sorted newest first by LastWriteTime, which also becomes CreatedAt, so
        // EnsureAutoBackupAsync can take the first item as the newest.
        var files = new DirectoryInfo(dir)
            .GetFiles($"{BackupFilePrefix}*.zip")
            .OrderByDescending(f => f.LastWriteTime);
        var list = files.Select(f => new BackupInfo
        {
            Path = f.FullName,
            FileName = f.Name,
            CreatedAt = f.LastWriteTime,
            SizeBytes = f.Length,
            Reason = ExtractReason(f.Name)
        }).ToList();
        return Task.FromResult(list);
    }

    public async Task<bool> RestoreAsync(string backupPath, CancellationToken ct = default)
    {
        // A missing archive throws before any pre-restore backup is written.
        if (!File.Exists(backupPath)) throw new FileNotFoundException("Záloha neexistuje", backupPath);

        // The finally clears the mark even when the pre-restore backup throws, and such a throw
        // aborts the restore before the live file is touched.
        _restoringPath = backupPath;
        try { await CreateBackupAsync("pre-restore", ct); }
        finally { _restoringPath = null; }
        // Releases file handles on the main database so the copy over it can open the file for
        // writing.
        await ReleaseConnectionsAsync();

        string target = MainDbPath;
        string extractTmp = target + ".restore.tmp";
        try
        {
            using (var zip = ZipFile.OpenRead(backupPath))
            {
                ZipArchiveEntry? entry = zip.GetEntry(EntryName);
                // Fallback for archives with another entry name: the first entry ending in .db,
                // compared case-insensitively.
                if (entry == null)
                    entry = zip.Entries.FirstOrDefault(e => e.FullName.EndsWith(".db", StringComparison.OrdinalIgnoreCase))
                        ?? throw new InvalidDataException("Záloha neobsahuje .db soubor.");
                entry.ExtractToFile(extractTmp, overwrite: true);
            }

            // Stale -wal and -shm files belong to the old database; leaving them next to the
            // restored file would let SQLite pair them with it.
            foreach (string sidecar in new[] { target + "-wal", target + "-shm" })
            {
                if (File.Exists(sidecar))
                {
                    try { File.Delete(sidecar); } catch { }
                }
            }

            File.Copy(extractTmp, target, overwrite: true);
            File.Delete(extractTmp);
        }
        catch
        {
            if (File.Exists(extractTmp))
            {
                try { File.Delete(extractTmp); } catch { }
            }
            throw;
        }

        // Every path that doesn't throw returns true, so failures reach callers only as
        // exceptions.
        return true;
    }

    public Task DeleteAsync(string backupPath)
    {
        // A path that no longer exists is ignored rather than reported.
        if (File.Exists(backupPath)) File.Delete(backupPath);
        return Task.CompletedTask;
    }

    public async Task EnsureAutoBackupAsync()
    {
        try
        {
            var existing = await ListBackupsAsync();
            var newest = existing.FirstOrDefault();
            // Example: with the newest archive 23 hours old the backup is skipped, at 25 hours one
            // is made; an empty list always leads to a backup.
            if (newest != null && newest.CreatedAt > DateTime.Now.AddHours(-AutoBackupIntervalHours))
            {
                FileLogger.Info($"Auto-backup: skip (newest {newest.CreatedAt:O})");
                return;
            }
            string path = await CreateBackupAsync("auto");
            FileLogger.Info("Auto-backup: created " + path);
        }
        catch (Exception ex)
        {
            // Any failure, including a failed backup, is only logged, so the caller never sees an
            // exception.
            FileLogger.Error("EnsureAutoBackupAsync failed", ex);
        }
    }

    public async Task ApplyRotationAsync(int keepCount = 10)
    {
        var backups = await ListBackupsAsync();
        if (backups.Count == 0) return;

        // The retention policy alone chooses the survivors; paths are compared case-insensitively,
        // and the archive being restored is added so rotation can't delete it.
        var keepSet = new HashSet<string>(
            BackupRetentionPolicy.SelectKeep(backups, DateTime.Today).Select(b => b.Path),
            StringComparer.OrdinalIgnoreCase);
        if (_restoringPath != null) keepSet.Add(_restoringPath);

        foreach (var b in backups)
        {
            if (keepSet.Contains(b.Path)) continue;
            // A file that can't be deleted is skipped silently and is tried again at the next
            // rotation.
            try { File.Delete(b.Path); } catch { }
        }
    }

    private async Task CheckpointWalAsync(CancellationToken ct)
    {
        try
        {
            using var scope = _services.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            if (db.Database.GetDbConnection().State != System.Data.ConnectionState.Open)
                await db.Database.OpenConnectionAsync(ct);
            using var cmd = db.Database.GetDbConnection().CreateCommand();
            // TRUNCATE writes WAL pages back into the main file and then resets the WAL to zero
            // length.
            cmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE);";
            await cmd.ExecuteNonQueryAsync(ct);
        }
        catch
        {
        }
    }

    private async Task ReleaseConnectionsAsync()
    {
        try
        {
            using var scope = _services.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            await db.Database.CloseConnectionAsync();
        }
        catch
        {
        }
        SqliteConnection.ClearAllPools();
        // Collecting twice around WaitForPendingFinalizers finalizes abandoned connections, and
        // the second ClearAllPools drops anything they returned to the pool.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        SqliteConnection.ClearAllPools();
    }

    private static string SanitizeReason(string reason)
    {
        // Example: "Pre restore!" becomes "Prerestore"; blank input or input with nothing left
        // after filtering becomes "manual", and long slugs are cut to 32 characters.
        if (string.IsNullOrWhiteSpace(reason)) return "manual";
        string cleaned = new string(reason.Where(c => char.IsLetterOrDigit(c) || c == '-' || c == '_').ToArray());
        if (string.IsNullOrEmpty(cleaned)) return "manual";
        return cleaned.Length > 32 ? cleaned[..32] : cleaned;
    }

    private static string ExtractReason(string fileName)
    {
        string core = fileName.StartsWith(BackupFilePrefix)
            ? fileName[BackupFilePrefix.Length..]
            : fileName;
        if (core.EndsWith(".zip")) core = core[..^4];
        var parts = core.Split('-');
        // Fewer than five parts means no slug follows the four stamp fields; otherwise parts from
        // index 4 are rejoined, so "pre-restore" comes back intact.
        if (parts.Length < 5) return "manual";
        return string.Join('-', parts.Skip(4));
    }
}
