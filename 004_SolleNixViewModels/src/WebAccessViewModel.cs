/*
 * Manages hosting access records through IWebAccessService. When an edit starts, the record's flat
 * columns are turned into a list of SectionEditor objects that the form binds to. On create or
 * update those sections are written back onto the entity just before it is saved. EditSections
 * therefore belongs to the item currently being edited and is rebuilt each time a new edit begins.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;
using SolleNix.ViewModels.Base;

namespace SolleNix.ViewModels;

/// <summary>
/// Hosting accesses; the form edits the record's flat columns as sections, written back on save.
/// </summary>
public partial class WebAccessViewModel : CrudListViewModel<WebAccess>
{
    private readonly IWebAccessService _service;

    /// <summary>
    /// Rebuilt by EditWithSections at the start of every edit and read by WriteSections on save.
    /// </summary>
    [ObservableProperty] private List<SectionEditor> _editSections = new();

    public WebAccessViewModel(IWebAccessService service)
    {
        _service = service;
    }

    protected override Task<int> GetTotalCountAsync() => _service.CountAsync();
    protected override Task<List<WebAccess>> GetAllAsync() => _service.GetAllAsync();
    protected override Task<List<WebAccess>> SearchAsync(string query) => _service.SearchAsync(query);
    protected override Task DeleteAsync(int id) => _service.DeleteAsync(id);
    protected override int GetId(WebAccess entity) => entity.Id;
    protected override string GetDeleteMessage(WebAccess entity) => $"Opravdu smazat přístupy k „{entity.Web}“?";

    protected override Task CreateAsync(WebAccess entity)
    {
        // The sections are copied onto the entity first, or the save would store the columns as
        // they were before editing.
        WriteSections(entity);
        return _service.CreateAsync(entity);
    }

    protected override Task UpdateAsync(WebAccess entity)
    {
        WriteSections(entity);
        return _service.UpdateAsync(entity);
    }

    protected override WebAccess CreateNew() => EditWithSections(new WebAccess());
    protected override WebAccess CloneForEdit(WebAccess source) => EditWithSections(ShallowCopy(source));

    /// <summary>
    /// Shared by new and existing items: it builds the editors from the item's flat fields and
    /// returns the same item, so the form and EditSections describe one object.
    /// </summary>
    private WebAccess EditWithSections(WebAccess item)
    {
        EditSections = SectionEntry.BuildFromFlatFields(item).Select(s => new SectionEditor(s)).ToList();
        return item;
    }

    private void WriteSections(WebAccess entity) =>
        SectionEntry.WriteToFlatFields(entity, EditSections.Select(s => s.Entry).ToList());
}
