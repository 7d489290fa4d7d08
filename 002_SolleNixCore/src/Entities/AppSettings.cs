namespace SolleNix.Core.Entities;

/// <summary>
/// One key and value pair of the application's settings.
/// </summary>
public class AppSettings
{
    public int Id { get; set; }
    public string Klic { get; set; } = string.Empty;
    public string Hodnota { get; set; } = string.Empty;
}
