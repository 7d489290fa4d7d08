/*
 * IBackupService is the contract for creating, listing, restoring, deleting and rotating backups.
 * CreateBackupAsync yields a nullable string, and ApplyRotationAsync keeps ten by default.
 */
using SolleNix.Core.Models;

namespace SolleNix.Core.Services;

public interface IBackupService
{
    Task<string?> CreateBackupAsync(string reason = "manual", CancellationToken ct = default);
    Task<List<BackupInfo>> ListBackupsAsync();
    Task<bool> RestoreAsync(string backupPath, CancellationToken ct = default);
    Task DeleteAsync(string backupPath);
    Task EnsureAutoBackupAsync();
    Task ApplyRotationAsync(int keepCount = 10);
}
