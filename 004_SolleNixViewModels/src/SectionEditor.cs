using SolleNix.Core.Entities;

namespace SolleNix.ViewModels;

/// <summary>
/// One section of the hosting form: its SectionEntry with its look and its fields labelled from
/// GetFieldDefinitions.
/// </summary>
public class SectionEditor
{
    public SectionEditor(SectionEntry entry)
    {
        Entry = entry;
        Fields = SectionEntry.GetFieldDefinitions(entry.Type)
            .Select(d => new SectionField(entry, d.Key, d.Label))
            .ToList();
    }

    public SectionEntry Entry { get; }
    public string Title => SectionEntry.GetDisplayName(Entry.Type);
    public string Icon => SectionEntry.GetIcon(Entry.Type);
    public string AccentKey => SectionEntry.GetAccentColorKey(Entry.Type);
    public List<SectionField> Fields { get; }
}

/// <summary>
/// One field of a section; the value is read from and written to the entry's Fields.
/// </summary>
public class SectionField(SectionEntry entry, string key, string label)
{
    public string Label { get; } = label;

    public string Value
    {
        get => entry.Fields.GetValueOrDefault(key, string.Empty);
        set => entry.Fields[key] = value;
    }
}
