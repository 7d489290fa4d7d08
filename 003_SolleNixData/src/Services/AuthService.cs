using Microsoft.EntityFrameworkCore;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;

namespace SolleNix.Data.Services;

/// <summary>
/// Handles sign-in, registration and user administration against the Uzivatele set, storing only
/// BCrypt hashes and keeping the failed-attempt count and lock time on each user row between calls.
/// </summary>
public class AuthService : IAuthService
{
    /// <summary>
    /// Five wrong passwords in a row lock the account for LockoutMinutes.
    /// </summary>
    private const int MaxFailedAttempts = 5;
    private const int LockoutMinutes = 15;

    private readonly AppDbContext _db;
    public AuthService(AppDbContext db) { _db = db; }

    /// <summary>
    /// Returns either the user or a user-facing error message, never both. Checks run in order:
    /// unknown login, deactivated, locked, then the hash comparison.
    /// </summary>
    public async Task<(Uzivatel? User, string? Error)> LoginAsync(string login, string password)
    {
        var user = await _db.Uzivatele.FirstOrDefaultAsync(u => u.Login == login);
        if (user == null) return (null, "Neplatné přihlašovací jméno.");
        if (!user.IsActive) return (null, "Účet je deaktivován.");
        // Assumes LockedUntil has a value whenever IsLocked is true. Example: with 14 min 30 s
        // left, Minutes is 14, so the message says 15 min.
        if (user.IsLocked) { var min = (user.LockedUntil!.Value - DateTime.Now).Minutes + 1; return (null, $"Účet je zamčený. Zkuste to za {min} min."); }
        if (!BCrypt.Net.BCrypt.Verify(password, user.PasswordHash))
        {
            // The incremented count is saved on both branches below, so it carries over to the
            // next call.
            user.FailedLoginAttempts++;
            if (user.FailedLoginAttempts >= MaxFailedAttempts)
            {
                user.LockedUntil = DateTime.Now.AddMinutes(LockoutMinutes);
                await _db.SaveChangesAsync();
                return (null, $"Účet byl zamčen na {LockoutMinutes} minut (příliš mnoho pokusů).");
            }
            await _db.SaveChangesAsync();
            // Example: after the third failure, remaining is 5 − 3 = 2.
            var remaining = MaxFailedAttempts - user.FailedLoginAttempts;
            return (null, $"Neplatné heslo. Zbývá {remaining} pokusů.");
        }
        // A correct password clears both the counter and any lock before recording the login time.
        user.FailedLoginAttempts = 0;
        user.LockedUntil = null;
        user.LastLogin = DateTime.Now;
        await _db.SaveChangesAsync();
        return (user, null);
    }

    public async Task<Uzivatel> RegisterAsync(string jmeno, string prijmeni, string login, string password)
    {
        var user = new Uzivatel
        {
            Jmeno = jmeno, Prijmeni = prijmeni, Login = login,
            PasswordHash = BCrypt.Net.BCrypt.HashPassword(password),
            IsActive = true, CreatedAt = DateTime.Now
        };
        _db.Uzivatele.Add(user);
        await _db.SaveChangesAsync();
        return user;
    }

    public async Task<(bool Success, string? Error)> ChangePasswordAsync(int userId, string oldPassword, string newPassword)
    {
        // FindAsync looks the user up by primary key.
        var user = await _db.Uzivatele.FindAsync(userId);
        if (user == null) return (false, "Uživatel nenalezen.");
        // The old password is checked first, so a stored hash is only replaced when the caller
        // knows the current password.
        if (!BCrypt.Net.BCrypt.Verify(oldPassword, user.PasswordHash)) return (false, "Staré heslo neodpovídá.");
        user.PasswordHash = BCrypt.Net.BCrypt.HashPassword(newPassword);
        await _db.SaveChangesAsync();
        return (true, null);
    }

    public async Task<bool> HasAnyUserAsync() => await _db.Uzivatele.AnyAsync();

    /// <summary>
    /// Users are listed newest first, by descending Id.
    /// </summary>
    public async Task<List<Uzivatel>> GetAllUsersAsync() =>
        await _db.Uzivatele.OrderByDescending(u => u.Id).ToListAsync();

    /// <summary>
    /// Copies only these five fields onto the tracked entity, so the password hash and lockout
    /// state stay unchanged.
    /// </summary>
    public async Task UpdateUserAsync(Uzivatel user)
    {
        var existing = await _db.Uzivatele.FindAsync(user.Id);
        if (existing == null) throw new InvalidOperationException("Uživatel nenalezen.");
        existing.Jmeno    = user.Jmeno;
        existing.Prijmeni = user.Prijmeni;
        existing.Email    = user.Email;
        existing.Login    = user.Login;
        existing.IsActive = user.IsActive;
        await _db.SaveChangesAsync();
    }

    /// <summary>
    /// Unlike ChangePasswordAsync, no old password is required.
    /// </summary>
    public async Task ResetPasswordAsync(int userId, string newPassword)
    {
        var user = await _db.Uzivatele.FindAsync(userId) ?? throw new InvalidOperationException("Uživatel nenalezen.");
        user.PasswordHash = BCrypt.Net.BCrypt.HashPassword(newPassword);
        await _db.SaveChangesAsync();
    }

    public async Task DeactivateUserAsync(int userId)
    {
        var user = await _db.Uzivatele.FindAsync(userId) ?? throw new InvalidOperationException("Uživatel nenalezen.");
        // A false IsActive makes LoginAsync refuse the account before it checks the password.
        user.IsActive = false;
        await _db.SaveChangesAsync();
    }
}
