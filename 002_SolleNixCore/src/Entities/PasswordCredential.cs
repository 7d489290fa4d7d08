namespace SolleNix.Core.Entities;

/// <summary>
/// One login of a password entry; Heslo is stored encrypted.
/// </summary>
public class PasswordCredential
{
    public int Id { get; set; }
    public int PasswordEntryId { get; set; }
    public PasswordEntry? PasswordEntry { get; set; }
    public string Popis { get; set; } = string.Empty;
    public string Jmeno { get; set; } = string.Empty;
    public string Heslo { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Poznamka { get; set; } = string.Empty;
    public DateTime DatumVytvoreni { get; set; }
    public DateTime? DatumUpravy { get; set; }
}
