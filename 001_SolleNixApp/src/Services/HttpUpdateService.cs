/*
 * Asks a version endpoint whether a newer release exists and, if so, downloads its zip.
 * CurrentVersion is read once in the constructor from the entry assembly. CheckForUpdateAsync
 * returns null on any failure, and IsNewerVersion compares the remote version with the local one.
 * DownloadUpdateAsync streams the archive into "update-temp" under the app's base directory and
 * reports percent progress. Unlike the check, the download does not catch anything, so HTTP and
 * I/O errors reach the caller.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using SolleNix.Core.Services;

namespace SolleNix.App.Services;

public class HttpUpdateService : IUpdateService
{
    public const string VersionUrl = "https://vendor.example/new/api/apps/heslar/version";
    private static readonly HttpClient _http = CreateClient();

    private static HttpClient CreateClient() => new()
    {
        Timeout = TimeSpan.FromSeconds(8),
        DefaultRequestHeaders = { ExpectContinue = false },
    };
    private static readonly JsonSerializerOptions _jsonOpts = new() { PropertyNameCaseInsensitive = true };

    public HttpUpdateService()
    {
        CurrentVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0.0";
    }

    public string CurrentVersion { get; }

    public async Task<UpdateInfo?> CheckForUpdateAsync()
    {
        FileLogger.Info($"Update check -> GET {VersionUrl}  current={CurrentVersion}");
        try
        {
            var json = await _http.GetStringAsync(VersionUrl);
            FileLogger.Info($"Update check <- body={json}");
            // A body of JSON "null" also yields null, the same as a failed check.
            return JsonSerializer.Deserialize<UpdateInfo>(json, _jsonOpts);
        }
        catch (Exception ex)
        {
            FileLogger.Error("Update check failed", ex);
            return null;
        }
    }

    public bool IsNewerVersion(UpdateInfo info)
    {
        // Returns false if either string fails to parse. The comparison is numeric, so "1.10.0" is
        // newer than "1.9.0". "2.0" counts as older than "2.0.0" because its missing build
        // component is -1.
        return Version.TryParse(info.Version, out var remote) &&
               Version.TryParse(CurrentVersion, out var local) &&
               remote > local;
    }

    public async Task<string?> DownloadUpdateAsync(UpdateInfo info, Action<int>? progressCallback = null)
    {
        FileLogger.Info($"Update download -> {info.Url}");
        var tempDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update-temp");
        Directory.CreateDirectory(tempDir);
        // FileMode.Create truncates, so downloading the same version again overwrites the earlier
        // zip.
        var zipPath = Path.Combine(tempDir, $"SolleNix-{info.Version}.zip");

        // ResponseHeadersRead returns once the headers arrive, so the body is streamed in chunks
        // instead of buffered whole, which is what makes progress reporting possible.
        using var response = await _http.GetAsync(info.Url, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();

        // -1 means the server sent no Content-Length; in that case no progress is reported at all.
        var totalBytes = response.Content.Headers.ContentLength ?? -1L;
        long bytesRead = 0;

        await using var stream = await response.Content.ReadAsStreamAsync();
        await using var fileStream = new FileStream(zipPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);

        var buffer = new byte[8192];
        int read;
        while ((read = await stream.ReadAsync(buffer)) > 0)
        {
            await fileStream.WriteAsync(buffer.AsMemory(0, read));
            bytesRead += read;
            if (totalBytes > 0)
                progressCallback?.Invoke((int)(bytesRead * 100 / totalBytes));
        }

        FileLogger.Info($"Update download ok {bytesRead} bytes -> {zipPath}");
        return zipPath;
    }
}
