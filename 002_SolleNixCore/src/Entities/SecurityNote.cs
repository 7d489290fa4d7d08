/*
 * SecurityNote is a data holder for one security note. Its string members default to empty, Typ
 * defaults to SecurityNoteType.Poznamka, and DatumUpravy stays null until it is set.
 */
using SolleNix.Core.Enums;

namespace SolleNix.Core.Entities;

public class SecurityNote
{
    public int Id { get; set; }
    public string Nazev { get; set; } = string.Empty;
    public SecurityNoteType Typ { get; set; } = SecurityNoteType.Poznamka;
    public string Obsah { get; set; } = string.Empty;
    public string SluzbaUrl { get; set; } = string.Empty;
    public string Poznamka { get; set; } = string.Empty;
    public DateTime DatumVytvoreni { get; set; }
    public DateTime? DatumUpravy { get; set; }
}
