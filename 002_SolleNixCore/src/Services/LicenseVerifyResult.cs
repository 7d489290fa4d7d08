namespace SolleNix.Core.Services;

/// <summary>
/// The licence server's answer; Error says why a key was refused.
/// </summary>
public record LicenseVerifyResult(bool Valid, string? Error, string? LicenseId);
