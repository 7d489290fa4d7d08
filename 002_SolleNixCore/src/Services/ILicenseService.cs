using SolleNix.Core.Entities;

namespace SolleNix.Core.Services;

/// <summary>
/// Subscribers to PremiumChanged refresh any premium-dependent UI when IsPremium flips.
/// </summary>
public interface ILicenseService
{
    /// <summary>
    /// True pokud je aplikace aktivovaná jako PREMIUM.
    /// </summary>
    bool IsPremium { get; }

    /// <summary>
    /// Aktuálně načtená licenční informace. Může být null.
    /// </summary>
    LicenseInfo? Current { get; }

    /// <summary>
    /// Raised when IsPremium changes.
    /// </summary>
    event EventHandler PremiumChanged;

    Task LoadAsync();

    /// <summary>
    /// Aktivuje nový klíč. Vrací (success, errorMessage).
    /// </summary>
    Task<(bool ok, string? error)> ActivateAsync(string email, string key);

    Task<bool> VerifyOnlineAsync();

    /// <summary>
    /// Vymaže licenci.
    /// </summary>
    Task ClearAsync();
}
