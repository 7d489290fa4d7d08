/*
 * Appends timestamped, level-tagged entries to a single log file under the user's local
 * application data folder. Info, Warn and Error all go through Write, which holds one static lock
 * so concurrent callers in this process do not interleave entries. Under that lock it creates the
 * folder, rolls the file to a single ".1" backup once it reaches the size limit, and then appends.
 * Any I/O failure is swallowed, so logging never throws back to the caller.
 */
using System;
using System.IO;
using System.Text;

namespace SolleNix.App.Services;

/// <summary>Jednoduchý souborový logger.
/// Soubor `%LocalAppData%\SolleNix\app.log` slouží jako last-resort debug.</summary>
public static class FileLogger
{
    private static readonly object _lock = new();
    private static readonly string LogDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolleNix");
    private static readonly string LogPath = Path.Combine(LogDir, "app.log");
    /// <summary>
    /// 5 * 1024 * 1024 = 5,242,880 bytes; Roll acts once the existing file is at least this long.
    /// </summary>
    private const long MaxSizeBytes = 5 * 1024 * 1024; // 5 MB — pak rotace

    public static string LogFilePath => LogPath;

    public static void Info(string message) => Write("INFO", message, null);

    public static void Warn(string message) => Write("WARN", message, null);

    public static void Error(string message, Exception? ex = null) => Write("ERROR", message, ex);

    private static void Write(string level, string message, Exception? ex)
    {
        lock (_lock)
        {
            try
            {
                Directory.CreateDirectory(LogDir);
                // Rolling happens before the append, so the entry that pushes the file past the
                // limit stays in it, and the next write starts a fresh file.
                Roll();

                var sb = new StringBuilder();
                sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                sb.Append(' ');
                sb.Append(level);
                sb.Append(' ');
                sb.AppendLine(message);
                if (ex != null)
                {
                    sb.AppendLine($"{ex.GetType().FullName}: {ex.Message}");
                    // StackTrace is null for an exception that was never thrown; AppendLine then
                    // writes just a line break.
                    sb.AppendLine(ex.StackTrace);
                }
                File.AppendAllText(LogPath, sb.ToString(), Encoding.UTF8);
            }
            catch
            {
                // pokud to nejde, kašleme
            }
        }
    }

    private static void Roll()
    {
        if (!File.Exists(LogPath)) return;
        var info = new FileInfo(LogPath);
        if (info.Length < MaxSizeBytes) return;
        var backup = LogPath + ".1";
        // Only one backup is kept; the previous ".1" is deleted so File.Move does not fail on an
        // existing target.
        if (File.Exists(backup)) File.Delete(backup);
        File.Move(LogPath, backup);
    }
}
