/*
 * Uzivatel is a user account record with login, lockout and timestamp data. CeleJmeno joins Jmeno
 * and Prijmeni with a space and trims the result, so an empty part leaves no stray outer space.
 */
namespace SolleNix.Core.Entities;

public class Uzivatel
{
    public int Id { get; set; }
    public string Jmeno { get; set; } = string.Empty;
    public string Prijmeni { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Login { get; set; } = string.Empty;
    public string PasswordHash { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    public DateTime? LastLogin { get; set; }
    public int FailedLoginAttempts { get; set; }
    public DateTime? LockedUntil { get; set; }
    public DateTime CreatedAt { get; set; }

    public string CeleJmeno => $"{Jmeno} {Prijmeni}".Trim();
    /// <summary>
    /// This is true only while LockedUntil is later than the local DateTime.Now, so a lock expires
    /// on its own without any write.
    /// </summary>
    public bool IsLocked => LockedUntil.HasValue && LockedUntil.Value > DateTime.Now;
}
