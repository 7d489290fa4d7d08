/*
 * Sends an error report as a JSON POST to a server endpoint. The Exception overload forwards the
 * message and stack trace. Report is async void, so callers cannot await it, and it returns to
 * them at its first await. Every exception is swallowed and the response status is ignored.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace SolleNix.App.Services;

/// <summary>Odesílá error zprávy + trace na server.
/// Fire-and-forget — chyba při odeslání nevyvolá další chyby a UI se neblokuje.</summary>
public static class RemoteErrorLogger
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(5) };
    private const string Endpoint = "https://vendor.example/new/api/apps/heslar/error";

    public static async void Report(string message, string? stackTrace = null, string? context = null)
    {
        try
        {
            // Three version components, or "?" when the entry assembly has no version.
            var version = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "?";
            var payload = new
            {
                app = "heslar",
                version,
                message,
                stackTrace = stackTrace ?? "",
                context = context ?? "",
                machine = Environment.MachineName,
                os = Environment.OSVersion.ToString(),
                timestamp = DateTime.UtcNow.ToString("o"),
            };
            var json = JsonSerializer.Serialize(payload);
            using var req = new HttpRequestMessage(HttpMethod.Post, Endpoint);
            req.Content = new StringContent(json, Encoding.UTF8, "application/json");
            await Http.SendAsync(req);     // ignorujeme status — best-effort
        }
        catch
        {
            // ignorovat — nemá smysl ohromovat uživatele
        }
    }

    public static void Report(Exception ex, string? context = null)
    {
        // StackTrace is null for an exception that was never thrown; Report then sends "".
        Report(ex.Message, ex.StackTrace, context);
    }
}
