namespace SolleNix.Core.Models;

/// <summary>
/// One backup archive; Reason is the slug from its file name (manual, auto, pre-restore).
/// </summary>
public class BackupInfo
{
    public string Path { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public long SizeBytes { get; set; }
    public string Reason { get; set; } = string.Empty;
}
