namespace SolleNix.Core.Entities;

/// <summary>
/// A named record owning one or more logins; the passwords live on its credentials.
/// </summary>
public class PasswordEntry
{
    public int Id { get; set; }
    public string Nazev { get; set; } = string.Empty;
    public string Kategorie { get; set; } = string.Empty;
    public string WebUrl { get; set; } = string.Empty;
    public string Poznamka { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public DateTime DatumVytvoreni { get; set; }
    public DateTime? DatumUpravy { get; set; }
    public List<PasswordCredential> Credentials { get; set; } = new();
}
