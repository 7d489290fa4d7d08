/*
 * Posts an email and license key as JSON to the licensing server and maps the reply into a
 * LicenseVerifyResult. Every outcome becomes a result rather than an exception. A non-success
 * status, a null body, and any exception (timeout, network, malformed JSON) each yield an invalid
 * result with a message. Request and response are written to FileLogger, with the key shortened by
 * Mask.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using SolleNix.Core.Services;

namespace SolleNix.App.Services;

/// <summary>Reálný ILicenseVerifyClient — POST JSON na licenční server,
/// který vrací { valid, error?, licenseId? }.</summary>
public class HttpLicenseVerifyClient : ILicenseVerifyClient
{
    public const string VerifyUrl = "https://vendor.example/new/api/apps/heslar/license/verify";
    /// <summary>Identifikátor aplikace, který server rozpozná (HESLAR).</summary>
    public const string AppCode = "heslar";

    /// <summary>
    /// With ExpectContinue off, the POST body goes out with the headers instead of waiting for a
    /// 100-Continue reply.
    /// </summary>
    private static HttpClient CreateClient() => new()
    {
        Timeout = TimeSpan.FromSeconds(8),
        DefaultRequestHeaders = { ExpectContinue = false },
    };
    private static readonly HttpClient _http = CreateClient();
    private static readonly JsonSerializerOptions _jsonOpts = new() { PropertyNameCaseInsensitive = true };

    public async Task<LicenseVerifyResult> VerifyAsync(string email, string key)
    {
        var url = VerifyUrl;
        FileLogger.Info($"License verify -> POST {url}  email={email}  key={Mask(key)}");
        try
        {
            // The anonymous type's property names become the JSON field names: product, email and
            // licenseKey.
            var payload = new { product = AppCode, email, licenseKey = key };
            var json = JsonSerializer.Serialize(payload);
            // Masking the whole JSON keeps only its first and last four characters, so the key
            // inside is not logged in full.
            FileLogger.Info($"License verify    body-bytes={Encoding.UTF8.GetByteCount(json)}  json={Mask(json)}");

            using var content = new StringContent(json, Encoding.UTF8);
            // This replaces the default text/plain type so the server sees exactly
            // application/json with charset utf-8.
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json")
            {
                CharSet = "utf-8"
            };
            using var response = await _http.PostAsync(url, content);
            // The body is read before the status check so that error responses are logged too.
            var body = await response.Content.ReadAsStringAsync();
            FileLogger.Info($"License verify <- HTTP {(int)response.StatusCode}  body={body}");

            if (!response.IsSuccessStatusCode)
                return new LicenseVerifyResult(false, $"Server vrátil {(int)response.StatusCode}", null);

            // Matching is case-insensitive, so "valid" maps to Valid; a reply without that field
            // leaves Valid false.
            var dto = JsonSerializer.Deserialize<VerifyDto>(body, _jsonOpts);
            if (dto is null) return new LicenseVerifyResult(false, "Prázdná odpověď serveru.", null);
            return new LicenseVerifyResult(dto.Valid, dto.Error, dto.LicenseId);
        }
        catch (Exception ex)
        {
            FileLogger.Error("License verify failed", ex);
            return new LicenseVerifyResult(false, "Nelze ověřit licenci: " + ex.Message, null);
        }
    }

    /// <summary>
    /// For example "ABCD-1234-WXYZ" (14 chars) becomes "ABCD…WXYZ"; keys of six characters or fewer
    /// are returned unchanged, and null or empty gives "(empty)".
    /// </summary>
    private static string Mask(string? key) =>
        string.IsNullOrEmpty(key) ? "(empty)" :
        key.Length > 6 ? key[..4] + "…" + key[^4..] : key;

    private class VerifyDto
    {
        public bool Valid { get; set; }
        public string? Error { get; set; }
        public string? LicenseId { get; set; }
    }
}
