namespace SolleNix.ViewModels;

/// <summary>
/// Represents the main sections of the application.
/// </summary>
public enum AppSection
{
    /// <summary>
    /// Members take values 0 to 8 in declared order; reordering changes their numbers.
    /// </summary>
    Dashboard,
    Passwords,
    WebAccess,
    Security,
    RecurringPayments,
    Tools,
    Import,
    UserManagement,
    Settings
}
