/*
 * Contract the login screen relies on: LoginAsync returns either the user or an error text,
 * registration creates a user, and password and account changes go by user id.
 */
using SolleNix.Core.Entities;

namespace SolleNix.Core.Services;

/// <summary>
/// Sign-in with lockout, and management of the application's users.
/// </summary>
public interface IAuthService
{
    Task<(Uzivatel? User, string? Error)> LoginAsync(string login, string password);
    Task<Uzivatel> RegisterAsync(string jmeno, string prijmeni, string login, string password);
    Task<(bool Success, string? Error)> ChangePasswordAsync(int userId, string oldPassword, string newPassword);
    Task<bool> HasAnyUserAsync();
    Task<List<Uzivatel>> GetAllUsersAsync();
    Task UpdateUserAsync(Uzivatel user);
    Task ResetPasswordAsync(int userId, string newPassword);
    Task DeactivateUserAsync(int userId);
}
