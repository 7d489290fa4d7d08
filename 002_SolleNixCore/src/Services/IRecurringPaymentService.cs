/*
 * IRecurringPaymentService is the asynchronous data access contract for RecurringPayment: count,
 * list, fetch by id with a nullable result, create returning the entity, update, delete by id and
 * text search.
 */
using SolleNix.Core.Entities;

namespace SolleNix.Core.Services;

public interface IRecurringPaymentService
{
    Task<int> CountAsync();
    Task<List<RecurringPayment>> GetAllAsync();
    Task<RecurringPayment?> GetByIdAsync(int id);
    Task<RecurringPayment> CreateAsync(RecurringPayment entity);
    Task UpdateAsync(RecurringPayment entity);
    Task DeleteAsync(int id);
    Task<List<RecurringPayment>> SearchAsync(string query);
}
