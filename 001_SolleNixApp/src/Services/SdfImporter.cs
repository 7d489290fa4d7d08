using System.Data.Common;
using System.Data.SqlServerCe;
using Microsoft.EntityFrameworkCore;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;
using SolleNix.Data;
using SolleNix.Data.Services;

namespace SolleNix.App.Services;

/// <summary>
/// Import from the SQL Server Compact database (.sdf) of the old password program, and the clearing
/// of all records before a fresh import.
/// </summary>
public static class SdfImporter
{
    // Legacy layout: table Hosting with the hosting accesses, table Hesla with the passwords (one
    // login each). Every column is text and may be NULL.
    private const string HostingTable = "Hosting";
    private const string PasswordsTable = "Hesla";

    private static readonly (string Column, Action<WebAccess, string> Set)[] HostingColumns =
    {
        ("Web", (w, v) => w.Web = v),
        ("Klient", (w, v) => w.KlientJmeno = v),
        ("Telefon", (w, v) => w.KlientTelefon = v),
        ("CmsWeb", (w, v) => w.CmsWeb = v),
        ("CmsJmeno", (w, v) => w.CmsJmeno = v),
        ("CmsHeslo", (w, v) => w.CmsHeslo = v),
        ("CpWeb", (w, v) => w.CpWeb = v),
        ("CpJmeno", (w, v) => w.CpUzivatel = v),
        ("CpHeslo", (w, v) => w.CpHeslo = v),
        ("FtpServer", (w, v) => w.FtpServer = v),
        ("FtpJmeno", (w, v) => w.FtpUzivatel = v),
        ("FtpHeslo", (w, v) => w.FtpHeslo = v),
        ("FtpWeb", (w, v) => w.FtpWeb = v),
        ("DbNazev", (w, v) => w.DbNazev = v),
        ("DbServer", (w, v) => w.DbServer = v),
        ("DbJmeno", (w, v) => w.DbJmeno = v),
        ("DbHeslo", (w, v) => w.DbHeslo = v),
        ("DbAdmin", (w, v) => w.DbPhpMyAdmin = v),
        ("Pop", (w, v) => w.EmailPop = v),
        ("Smtp", (w, v) => w.EmailSmtp = v),
        ("Imap", (w, v) => w.EmailImap = v),
        ("Poznamka", (w, v) => w.Poznamka = v),
    };

    private static readonly (string Column, Action<PasswordEntry, PasswordCredential, string> Set)[] PasswordColumns =
    {
        ("Nazev", (e, c, v) => e.Nazev = v),
        ("Kategorie", (e, c, v) => e.Kategorie = v),
        ("Web", (e, c, v) => e.WebUrl = v),
        ("Jmeno", (e, c, v) => c.Jmeno = v),
        ("Heslo", (e, c, v) => c.Heslo = v),
        ("Email", (e, c, v) => c.Email = v),
        ("Poznamka", (e, c, v) => e.Poznamka = v),
    };

    /// <summary>
    /// Adds every legacy hosting access and password to the database at dbPath, all or nothing;
    /// the services encrypt the passwords with crypto. Runs off the UI thread.
    /// </summary>
    public static string Run(string sdfPath, string dbPath, ICryptoService crypto)
    {
        using var legacy = new SqlCeConnection($"Data Source={sdfPath}");
        legacy.Open();
        using var db = Open(dbPath);
        using var transaction = db.Database.BeginTransaction();

        var webAccesses = new WebAccessService(db, crypto);
        int hosting = ReadRows(legacy, HostingTable, HostingColumns.Select(c => c.Column), reader =>
        {
            var item = new WebAccess();
            for (int i = 0; i < HostingColumns.Length; i++) HostingColumns[i].Set(item, Text(reader, i));
            webAccesses.CreateAsync(item).GetAwaiter().GetResult();
        });

        var passwords = new PasswordService(db, crypto);
        int entries = ReadRows(legacy, PasswordsTable, PasswordColumns.Select(c => c.Column), reader =>
        {
            var entry = new PasswordEntry();
            var credential = new PasswordCredential();
            for (int i = 0; i < PasswordColumns.Length; i++) PasswordColumns[i].Set(entry, credential, Text(reader, i));
            entry.Credentials.Add(credential);
            passwords.CreateAsync(entry).GetAwaiter().GetResult();
        });

        transaction.Commit();
        return $"Import dokončen: webové přístupy {hosting}, hesla {entries}.";
    }

    /// <summary>
    /// Deletes all records (web accesses, password entries with their credentials, security notes,
    /// payments); users, settings and the licence stay.
    /// </summary>
    public static void ClearAllData(string dbPath)
    {
        using var db = Open(dbPath);
        using var transaction = db.Database.BeginTransaction();
        db.PasswordCredentials.ExecuteDelete();
        db.PasswordEntries.ExecuteDelete();
        db.WebAccesses.ExecuteDelete();
        db.SecurityNotes.ExecuteDelete();
        db.RecurringPayments.ExecuteDelete();
        transaction.Commit();
    }

    private static AppDbContext Open(string dbPath) =>
        new(new DbContextOptionsBuilder<AppDbContext>().UseSqlite($"Data Source={dbPath}").Options);

    private static int ReadRows(SqlCeConnection legacy, string table, IEnumerable<string> columns, Action<DbDataReader> add)
    {
        using var command = new SqlCeCommand($"SELECT {string.Join(", ", columns)} FROM {table}", legacy);
        using var reader = command.ExecuteReader();
        int count = 0;
        for (; reader.Read(); count++) add(reader);
        return count;
    }

    private static string Text(DbDataReader reader, int ordinal) =>
        reader.IsDBNull(ordinal) ? string.Empty : Convert.ToString(reader.GetValue(ordinal)) ?? string.Empty;
}
