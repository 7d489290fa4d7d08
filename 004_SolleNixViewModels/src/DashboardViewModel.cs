/*
 * Loads the figures for the start screen each time it is shown: four counts asked of their
 * services one after another, then all payments filtered in memory to the upcoming ones. An
 * exception stops the load, keeps whatever values were set before it, and puts its message into
 * ErrorMessage; IsLoading covers the whole load.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;
using SolleNix.ViewModels.Base;

namespace SolleNix.ViewModels;

/// <summary>
/// Counts of the four record kinds, and the active payments due between today and the end of their
/// UpozorneniDnuPredem window.
/// </summary>
public partial class DashboardViewModel : ViewModelBase
{
    private readonly IPasswordService _passwords;
    private readonly IWebAccessService _webAccesses;
    private readonly ISecurityNoteService _securityNotes;
    private readonly IRecurringPaymentService _payments;

    [ObservableProperty] private int _passwordCount;
    [ObservableProperty] private int _webAccessCount;
    [ObservableProperty] private int _securityNoteCount;
    [ObservableProperty] private int _paymentCount;
    [ObservableProperty] private List<RecurringPayment> _upcomingPayments = new();

    public DashboardViewModel(IPasswordService passwords, IWebAccessService webAccesses,
        ISecurityNoteService securityNotes, IRecurringPaymentService payments)
    {
        _passwords = passwords;
        _webAccesses = webAccesses;
        _securityNotes = securityNotes;
        _payments = payments;
    }

    public override async Task InitializeAsync()
    {
        IsLoading = true;
        try
        {
            PasswordCount = await _passwords.CountAsync();
            WebAccessCount = await _webAccesses.CountAsync();
            SecurityNoteCount = await _securityNotes.CountAsync();
            PaymentCount = await _payments.CountAsync();
            // Dates are compared without time, so a payment due later today still counts. Example:
            // on the 1st with UpozorneniDnuPredem 14, payments dated the 1st through the 15th
            // pass.
            var today = DateTime.Today;
            UpcomingPayments = (await _payments.GetAllAsync())
                .Where(p => p.Aktivni && p.DatumPlatby?.Date >= today
                         && p.DatumPlatby?.Date <= today.AddDays(p.UpozorneniDnuPredem))
                .ToList();
            // Cleared after a successful load so a message from an earlier failure disappears.
            ErrorMessage = string.Empty;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            ReportError(ex, "Dashboard.InitializeAsync");
        }
        finally
        {
            IsLoading = false;
        }
    }
}
