/*
 * Fetches the current ad payload over HTTP and keeps the raw response as a JSON cache file in
 * local app data. If the fetch or parse fails, the cached copy is returned instead, and an empty
 * AdsPayload is returned when there is no usable cache. On success, banner images start
 * downloading in the background into an "images" subfolder and are not awaited. Each image is
 * named by the SHA-1 hex of its URL plus the URL's extension, and existing files are skipped.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;

namespace SolleNix.App.Services;

/// <summary>Ads client — fetch from server, cache local JSON.</summary>
public class HttpAdsService : IAdsService
{
    public const string AdsUrl = "https://vendor.example/new/api/apps/heslar/ads";

    /// <summary>
    /// One shared client serves both the payload and the image downloads; the 5-second timeout
    /// applies to each request separately.
    /// </summary>
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(5) };
    private static readonly JsonSerializerOptions _jsonOpts = new() { PropertyNameCaseInsensitive = true };
    private static string CachePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SolleNix", "ads-cache.json");

    public async Task<AdsPayload> GetActiveAsync()
    {
        try
        {
            var json = await _http.GetStringAsync(AdsUrl);
            var payload = JsonSerializer.Deserialize<AdsPayload>(json, _jsonOpts);
            // A body of JSON "null" deserializes to null; throwing sends it down the same
            // cache-fallback path as a network error.
            if (payload is null) throw new InvalidDataException("Empty ads payload");
            // Persist cache file + images
            Directory.CreateDirectory(Path.GetDirectoryName(CachePath)!);
            // The exact server text is cached, not a re-serialized payload, so the fallback parses
            // the same JSON the server sent.
            await File.WriteAllTextAsync(CachePath, json);
            // The discarded task lets the method return without waiting for images; each image
            // failure is logged inside CacheImagesAsync.
            _ = CacheImagesAsync(payload.Ads); // background image cache (fire-and-forget)
            return payload;
        }
        catch (Exception ex)
        {
            FileLogger.Warn($"Ads fetch failed, using cache: {ex.Message}");
            if (File.Exists(CachePath))
            {
                var cached = JsonSerializer.Deserialize<AdsPayload>(
                    await File.ReadAllTextAsync(CachePath), _jsonOpts);
                // A cache file containing "null" falls through to the empty payload.
                if (cached is not null) return cached;
            }
            // Fallback — empty payload (caller will show no ads)
            return new AdsPayload();
        }
    }

    private static async Task CacheImagesAsync(System.Collections.Generic.IEnumerable<AdBanner> ads)
    {
        var cacheDir = Path.Combine(Path.GetDirectoryName(CachePath)!, "images");
        Directory.CreateDirectory(cacheDir);
        foreach (var ad in ads)
        {
            if (string.IsNullOrWhiteSpace(ad.ImageUrl)) continue;
            var localName = Sha1(ad.ImageUrl);
            // For an image URL ending in "banner.png" this gives 40 hex characters plus ".png"; a
            // URL with no extension gives a bare hash name.
            var localPath = Path.Combine(cacheDir, localName + Path.GetExtension(ad.ImageUrl));
            // An already cached file is never refetched, even if the server replaces the image at
            // the same URL.
            if (File.Exists(localPath)) continue;
            try
            {
                var bytes = await _http.GetByteArrayAsync(ad.ImageUrl);
                await File.WriteAllBytesAsync(localPath, bytes);
            }
            catch (Exception ex) { FileLogger.Warn($"Ad image cache miss for {ad.ImageUrl}: {ex.Message}"); }
        }
    }

    private static string Sha1(string input)
    {
        var hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(input));
        var sb = new System.Text.StringBuilder(40);
        // "x2" gives two lowercase hex digits per byte, so the 20-byte hash becomes 40 characters,
        // which matches the builder's capacity.
        foreach (var b in hash) sb.Append(b.ToString("x2"));
        return sb.ToString();
    }
}
