/*
 * Holds one hosted site's access details: client contacts, control panel, FTP, database, CMS and
 * mail server settings, plus note, tags and creation and edit times.
 */
namespace SolleNix.Core.Entities;

/// <summary>
/// One hosting record. The section columns are mapped to editable blocks by SectionEntry; the four
/// Heslo columns are stored encrypted.
/// </summary>
public class WebAccess
{
    public int Id { get; set; }
    /// <summary>
    /// SdfImporter fills this and most of the following columns from legacy Hosting columns of the
    /// same or similar name.
    /// </summary>
    public string Web { get; set; } = string.Empty;
    public string KlientJmeno { get; set; } = string.Empty;
    public string KlientTelefon { get; set; } = string.Empty;
    public string CpWeb { get; set; } = string.Empty;
    /// <summary>
    /// Filled by SdfImporter from the legacy CpJmeno column, as FtpUzivatel is filled from
    /// FtpJmeno.
    /// </summary>
    public string CpUzivatel { get; set; } = string.Empty;
    public string CpHeslo { get; set; } = string.Empty;
    public string FtpServer { get; set; } = string.Empty;
    public string FtpUzivatel { get; set; } = string.Empty;
    public string FtpHeslo { get; set; } = string.Empty;
    public string FtpWeb { get; set; } = string.Empty;
    public string DbJmeno { get; set; } = string.Empty;
    public string DbHeslo { get; set; } = string.Empty;
    public string DbNazev { get; set; } = string.Empty;
    public string DbServer { get; set; } = string.Empty;
    /// <summary>
    /// Filled by SdfImporter from the legacy DbAdmin column.
    /// </summary>
    public string DbPhpMyAdmin { get; set; } = string.Empty;
    public string CmsJmeno { get; set; } = string.Empty;
    public string CmsHeslo { get; set; } = string.Empty;
    public string CmsWeb { get; set; } = string.Empty;
    public string EmailPop { get; set; } = string.Empty;
    public string EmailSmtp { get; set; } = string.Empty;
    public string EmailImap { get; set; } = string.Empty;
    /// <summary>
    /// SdfImporter maps no legacy column to this one, nor to WebMailServer and TelefonHosting, so
    /// imported rows leave them empty.
    /// </summary>
    public string DocasnaAdresa { get; set; } = string.Empty;
    public string WebMailServer { get; set; } = string.Empty;
    public string TelefonHosting { get; set; } = string.Empty;
    public string Poznamka { get; set; } = string.Empty;
    /// <summary>
    /// Neither Tagy nor SectionsJson is filled by SdfImporter; both stay empty on imported rows.
    /// </summary>
    public string Tagy { get; set; } = string.Empty;
    public string SectionsJson { get; set; } = string.Empty;
    public DateTime DatumVytvoreni { get; set; }
    /// <summary>
    /// Nullable, unlike DatumVytvoreni, so a record can carry no edit time.
    /// </summary>
    public DateTime? DatumUpravy { get; set; }
}
