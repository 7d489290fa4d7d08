/*
 * SectionEntry holds one group of credential fields for a WebAccess record: a type key, a sort
 * position and a string dictionary of field values. Static switches map the keys "cms", "cp",
 * "ftp", "db", "email" and "other" to field definitions, a display name, an icon glyph and a brush
 * resource key. BuildFromFlatFields splits a WebAccess record's flat columns into six sections,
 * and WriteToFlatFields copies them back by type and field key. A round trip keeps values only
 * while the keys used in those two methods match the keys in GetFieldDefinitions.
 */
namespace SolleNix.Core.Entities;

public class SectionEntry
{
    /// <summary>
    /// Every switch below matches this value exactly and case-sensitively, so "CMS" falls into the
    /// fallback branches.
    /// </summary>
    public string Type { get; set; } = string.Empty;
    /// <summary>
    /// BuildFromFlatFields assigns 0 to 5 in its fixed call order; CreateEmpty stores whatever the
    /// caller passes.
    /// </summary>
    public int SortOrder { get; set; }
    /// <summary>
    /// Keys are the field keys from GetFieldDefinitions, not the labels. Entries built by this
    /// class never hold null values.
    /// </summary>
    public Dictionary<string, string> Fields { get; set; } = new();

    /// <summary>
    /// Returns field definitions for each section type.
    /// (key, label, isSensitive)
    /// </summary>
    public static List<(string Key, string Label, bool IsSensitive)> GetFieldDefinitions(string type) => type switch
    {
        "cms" => new()
        {
            ("Web", "Web", false),
            ("Uzivatel", "Uživatel", false),
            ("Heslo", "Heslo", true)
        },
        "cp" => new()
        {
            ("Web", "Web", false),
            ("Uzivatel", "Uživatel", false),
            ("Heslo", "Heslo", true)
        },
        "ftp" => new()
        {
            ("Server", "Server", false),
            ("Uzivatel", "Uživatel", false),
            ("Heslo", "Heslo", true),
            ("Web", "Web", false)
        },
        "db" => new()
        {
            ("Nazev", "Název", false),
            ("Server", "Server", false),
            ("Uzivatel", "Uživatel", false),
            ("Heslo", "Heslo", true),
            ("PhpMyAdmin", "phpMyAdmin", false)
        },
        "email" => new()
        {
            ("POP", "POP", false),
            ("SMTP", "SMTP", false),
            ("IMAP", "IMAP", false)
        },
        "other" => new()
        {
            ("DocasnaAdresa", "Dočasná adresa", false),
            ("WebMail", "WebMail", false),
            ("TelHosting", "Tel. hosting", false)
        },
        _ => new()
    };

    /// <summary>
    /// An unknown type returns the raw type string unchanged, so an unrecognised section still
    /// shows a non-empty name.
    /// </summary>
    public static string GetDisplayName(string type) => type switch
    {
        "cms" => "CMS",
        "cp" => "Ovládací panel (CP)",
        "ftp" => "FTP",
        "db" => "Databáze",
        "email" => "E-mail",
        "other" => "Další",
        _ => type
    };

    /// <summary>
    /// An unknown type gets the same glyph as "other".
    /// </summary>
    public static string GetIcon(string type) => type switch
    {
        "cms" => "\uE71B",
        "cp" => "\uE8B7",
        "ftp" => "\uE896",
        "db" => "\uE968",
        "email" => "\uE715",
        "other" => "\uE8C8",
        _ => "\uE8C8"
    };

    /// <summary>
    /// These strings are resource key names; an unknown type falls back to "SectionOtherBrush", as
    /// "other" does.
    /// </summary>
    public static string GetAccentColorKey(string type) => type switch
    {
        "cms" => "SectionCmsBrush",
        "cp" => "SectionCpBrush",
        "ftp" => "SectionFtpBrush",
        "db" => "SectionDbBrush",
        "email" => "SectionEmailBrush",
        "other" => "SectionOtherBrush",
        _ => "SectionOtherBrush"
    };

    /// <summary>
    /// Converts flat WebAccess fields into a list of SectionEntry.
    /// </summary>
    public static List<SectionEntry> BuildFromFlatFields(Entities.WebAccess wa)
    {
        var sections = new List<SectionEntry>();
        // The local function captures this counter and post-increments it, so the six sections get
        // SortOrder 0 to 5 in the order of the calls below.
        int order = 0;

        void AddSection(string type, params (string key, string? value)[] fields)
        {
            var entry = new SectionEntry { Type = type, SortOrder = order++ };
            foreach (var (key, value) in fields)
                entry.Fields[key] = value ?? string.Empty;
            sections.Add(entry);
        }

        AddSection("cms",
            ("Web", wa.CmsWeb), ("Uzivatel", wa.CmsJmeno), ("Heslo", wa.CmsHeslo));
        AddSection("cp",
            ("Web", wa.CpWeb), ("Uzivatel", wa.CpUzivatel), ("Heslo", wa.CpHeslo));
        AddSection("ftp",
            ("Server", wa.FtpServer), ("Uzivatel", wa.FtpUzivatel), ("Heslo", wa.FtpHeslo), ("Web", wa.FtpWeb));
        AddSection("db",
            ("Nazev", wa.DbNazev), ("Server", wa.DbServer), ("Uzivatel", wa.DbJmeno), ("Heslo", wa.DbHeslo), ("PhpMyAdmin", wa.DbPhpMyAdmin));
        AddSection("email",
            ("POP", wa.EmailPop), ("SMTP", wa.EmailSmtp), ("IMAP", wa.EmailImap));
        AddSection("other",
            ("DocasnaAdresa", wa.DocasnaAdresa), ("WebMail", wa.WebMailServer), ("TelHosting", wa.TelefonHosting));

        return sections;
    }

    /// <summary>
    /// Writes a list of SectionEntry back to WebAccess flat columns.
    /// </summary>
    public static void WriteToFlatFields(Entities.WebAccess wa, List<SectionEntry> sections)
    {
        // Only the first section of a given type is read, so later duplicates are ignored. If the
        // type or key is missing, the result is an empty string, which overwrites the column
        // instead of keeping its old value.
        string? Get(string type, string key) =>
            sections.FirstOrDefault(s => s.Type == type)?.Fields.GetValueOrDefault(key) ?? string.Empty;

        // The section key "Uzivatel" writes to CmsJmeno here and to DbJmeno below, while "cp" and
        // "ftp" write it to their Uzivatel columns.
        wa.CmsWeb = Get("cms", "Web"); wa.CmsJmeno = Get("cms", "Uzivatel"); wa.CmsHeslo = Get("cms", "Heslo");
        wa.CpWeb = Get("cp", "Web"); wa.CpUzivatel = Get("cp", "Uzivatel"); wa.CpHeslo = Get("cp", "Heslo");
        wa.FtpServer = Get("ftp", "Server"); wa.FtpUzivatel = Get("ftp", "Uzivatel"); wa.FtpHeslo = Get("ftp", "Heslo"); wa.FtpWeb = Get("ftp", "Web");
        wa.DbNazev = Get("db", "Nazev"); wa.DbServer = Get("db", "Server"); wa.DbJmeno = Get("db", "Uzivatel"); wa.DbHeslo = Get("db", "Heslo"); wa.DbPhpMyAdmin = Get("db", "PhpMyAdmin");
        wa.EmailPop = Get("email", "POP"); wa.EmailSmtp = Get("email", "SMTP"); wa.EmailImap = Get("email", "IMAP");
        wa.DocasnaAdresa = Get("other", "DocasnaAdresa"); wa.WebMailServer = Get("other", "WebMail"); wa.TelefonHosting = Get("other", "TelHosting");
    }

    /// <summary>
    /// Creates an empty SectionEntry with all field keys pre-populated.
    /// </summary>
    public static SectionEntry CreateEmpty(string type, int sortOrder)
    {
        var entry = new SectionEntry { Type = type, SortOrder = sortOrder };
        // An unknown type has no definitions, so the new entry's Fields stays empty.
        foreach (var (key, _, _) in GetFieldDefinitions(type))
            entry.Fields[key] = string.Empty;
        return entry;
    }

    public SectionEntry Clone() => new()
    {
        Type = Type,
        SortOrder = SortOrder,
        Fields = new Dictionary<string, string>(Fields)
    };
}
