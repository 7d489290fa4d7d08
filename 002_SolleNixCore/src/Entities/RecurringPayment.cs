/*
 * Holds one repeating payment: what is paid for, how to reach and manage the service, the amount,
 * period and bank details, and the validity and reminder dates.
 */
namespace SolleNix.Core.Entities;

/// <summary>
/// A subscription or other repeating payment; Heslo is stored encrypted. The defaults match the
/// columns that SchemaMigrator creates.
/// </summary>
public class RecurringPayment
{
    public int Id { get; set; }
    public string Nazev { get; set; } = string.Empty;
    public string Sluzba { get; set; } = string.Empty;
    public string Kategorie { get; set; } = string.Empty;
    public string Poskytovatel { get; set; } = string.Empty;
    public string WebUrl { get; set; } = string.Empty;
    public string SpravaUrl { get; set; } = string.Empty;
    public string Login { get; set; } = string.Empty;
    public string Heslo { get; set; } = string.Empty;
    public decimal Castka { get; set; }
    /// <summary>
    /// Currency code; a payment created without setting it is in CZK.
    /// </summary>
    public string Mena { get; set; } = "CZK";
    public string Perioda { get; set; } = string.Empty;
    public string ZpusobPlatby { get; set; } = string.Empty;
    public string CisloUctu { get; set; } = string.Empty;
    public string VariabilniSymbol { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, and a payment with no date never counts as upcoming on the dashboard, because
    /// comparisons with null fail.
    /// </summary>
    public DateTime? DatumPlatby { get; set; }
    public DateTime? ZacatekPlatnosti { get; set; }
    public DateTime? KonecPlatnosti { get; set; }
    public bool AutomatickeObnoveni { get; set; } = true;
    /// <summary>
    /// Length of the dashboard's lookahead: with 14, a payment dated up to 14 days after today is
    /// listed as upcoming.
    /// </summary>
    public int UpozorneniDnuPredem { get; set; } = 14;
    public string Poznamka { get; set; } = string.Empty;
    public string Tagy { get; set; } = string.Empty;
    /// <summary>
    /// Only payments with this set appear in the dashboard's upcoming list.
    /// </summary>
    public bool Aktivni { get; set; } = true;
    public DateTime DatumVytvoreni { get; set; }
    public DateTime? DatumUpravy { get; set; }
}
