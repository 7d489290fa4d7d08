/*
 * IWebAccessService is the asynchronous data access contract for WebAccess records: count, list,
 * nullable fetch by id, create returning the entity, update, delete and text search.
 */
using SolleNix.Core.Entities;

namespace SolleNix.Core.Services;

public interface IWebAccessService
{
    Task<int> CountAsync();
    Task<List<WebAccess>> GetAllAsync();
    Task<WebAccess?> GetByIdAsync(int id);
    Task<WebAccess> CreateAsync(WebAccess entity);
    Task UpdateAsync(WebAccess entity);
    Task DeleteAsync(int id);
    Task<List<WebAccess>> SearchAsync(string query);
}
