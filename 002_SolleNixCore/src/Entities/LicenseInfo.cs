namespace SolleNix.Core.Entities;

/// <summary>
/// The activated licence; only the first row is used.
/// </summary>
public class LicenseInfo
{
    public int Id { get; set; }
    public string Email { get; set; } = string.Empty;
    public string LicenseKey { get; set; } = string.Empty;
    public DateTime ActivatedAt { get; set; }
    public DateTime LastVerifiedAt { get; set; }
    public bool IsValid { get; set; }
}
