using SolleNix.Core.Entities;

namespace SolleNix.Core.Services;

/// <summary>
/// Callers treat null as "show no banner" rather than as an error.
/// </summary>
public interface IAdsService
{
    /// <summary>
    /// Returns the active ad payload. Returns null when no banner should be shown.
    /// </summary>
    Task<AdsPayload?> GetActiveAsync();
}
