/*
 * ISecurityNoteService is the asynchronous data access contract for SecurityNote, covering count,
 * list, nullable lookup by id, create returning the entity, update, delete and text search.
 */
using SolleNix.Core.Entities;

namespace SolleNix.Core.Services;

public interface ISecurityNoteService
{
    Task<int> CountAsync();
    Task<List<SecurityNote>> GetAllAsync();
    Task<SecurityNote?> GetByIdAsync(int id);
    Task<SecurityNote> CreateAsync(SecurityNote entity);
    Task UpdateAsync(SecurityNote entity);
    Task DeleteAsync(int id);
    Task<List<SecurityNote>> SearchAsync(string query);
}
