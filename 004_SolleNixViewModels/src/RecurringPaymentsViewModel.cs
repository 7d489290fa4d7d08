/*
 * Plugs recurring payments into the shared CRUD list: each data override passes straight to
 * IRecurringPaymentService, new records start from the entity's defaults, and editing works on a
 * ShallowCopy of the selected payment.
 */
using SolleNix.Core.Entities;
using SolleNix.Core.Services;
using SolleNix.ViewModels.Base;

namespace SolleNix.ViewModels;

/// <summary>
/// Recurring payments (subscriptions, hosting, domains) with their access and payment details.
/// </summary>
public partial class RecurringPaymentsViewModel : CrudListViewModel<RecurringPayment>
{
    private readonly IRecurringPaymentService _service;

    public RecurringPaymentsViewModel(IRecurringPaymentService service)
    {
        _service = service;
    }

    protected override Task<int> GetTotalCountAsync() => _service.CountAsync();
    protected override Task<List<RecurringPayment>> GetAllAsync() => _service.GetAllAsync();
    protected override Task<List<RecurringPayment>> SearchAsync(string query) => _service.SearchAsync(query);
    protected override Task CreateAsync(RecurringPayment entity) => _service.CreateAsync(entity);
    protected override Task UpdateAsync(RecurringPayment entity) => _service.UpdateAsync(entity);
    protected override Task DeleteAsync(int id) => _service.DeleteAsync(id);
    protected override int GetId(RecurringPayment entity) => entity.Id;
    protected override string GetDeleteMessage(RecurringPayment entity) => $"Opravdu smazat platbu „{entity.Nazev}“?";
    /// <summary>
    /// new() gives CZK, automatic renewal, a 14-day reminder and active status, so an unchanged new
    /// payment shows on the dashboard once it is due within two weeks.
    /// </summary>
    protected override RecurringPayment CreateNew() => new();
    protected override RecurringPayment CloneForEdit(RecurringPayment source) => ShallowCopy(source);
}
