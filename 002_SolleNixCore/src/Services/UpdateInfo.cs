namespace SolleNix.Core.Services;

/// <summary>
/// The newest published version and the address of its zip.
/// </summary>
public class UpdateInfo
{
    public string Version { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
}
