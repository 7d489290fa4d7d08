/*
 * Lists, searches, creates, edits and deletes security notes by forwarding each CrudListViewModel
 * hook to ISecurityNoteService; the base class decides when each hook runs. The type picker list
 * is built once per instance from every SecurityNoteType value, paired with the text of its
 * Description attribute, so a value without that attribute makes construction throw. Editing works
 * on the result of ShallowCopy of the selected note.
 */
using System.ComponentModel;
using System.Reflection;
using SolleNix.Core.Entities;
using SolleNix.Core.Enums;
using SolleNix.Core.Services;
using SolleNix.ViewModels.Base;

namespace SolleNix.ViewModels;

/// <summary>
/// Security notes (2FA and recovery codes, keys, certificates).
/// </summary>
public partial class SecurityViewModel : CrudListViewModel<SecurityNote>
{
    /// <summary>
    /// The only data source; every hook below delegates to it.
    /// </summary>
    private readonly ISecurityNoteService _service;

    /// <summary>The note types with their Description text, for the type picker.</summary>
    public List<KeyValuePair<SecurityNoteType, string>> NoteTypes { get; } = Enum.GetValues<SecurityNoteType>()
        .Select(t => KeyValuePair.Create(t,
            typeof(SecurityNoteType).GetField(t.ToString())!.GetCustomAttribute<DescriptionAttribute>()!.Description))
        .ToList();

    public SecurityViewModel(ISecurityNoteService service)
    {
        _service = service;
    }

    protected override Task<int> GetTotalCountAsync() => _service.CountAsync();
    protected override Task<List<SecurityNote>> GetAllAsync() => _service.GetAllAsync();
    protected override Task<List<SecurityNote>> SearchAsync(string query) => _service.SearchAsync(query);
    protected override Task CreateAsync(SecurityNote entity) => _service.CreateAsync(entity);
    protected override Task UpdateAsync(SecurityNote entity) => _service.UpdateAsync(entity);
    protected override Task DeleteAsync(int id) => _service.DeleteAsync(id);
    protected override int GetId(SecurityNote entity) => entity.Id;
    /// <summary>
    /// The confirmation text quotes the note's Nazev.
    /// </summary>
    protected override string GetDeleteMessage(SecurityNote entity) => $"Opravdu smazat poznámku „{entity.Nazev}“?";
    protected override SecurityNote CreateNew() => new();
    protected override SecurityNote CloneForEdit(SecurityNote source) => ShallowCopy(source);
}
