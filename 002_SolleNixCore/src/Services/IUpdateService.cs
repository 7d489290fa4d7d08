/*
 * IUpdateService is the update contract: check for an UpdateInfo, download it with an optional
 * integer progress callback, and test whether it is newer.
 */
namespace SolleNix.Core.Services;

public interface IUpdateService
{
    Task<UpdateInfo?> CheckForUpdateAsync();
    Task<string?> DownloadUpdateAsync(UpdateInfo info, Action<int>? progressCallback = null);
    bool IsNewerVersion(UpdateInfo info);
    string CurrentVersion { get; }
}
