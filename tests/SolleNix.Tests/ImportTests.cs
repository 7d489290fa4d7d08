/*
 * Runs the import screen end to end. It builds a legacy SQLite file with Hosting and Hesla tables,
 * connects ImportViewModel's actions to SdfImporter against a database at the main path, and then
 * drives the commands. It checks the error for an empty path, then a missing file, and then a
 * successful import. Secret columns must be stored without their plaintext yet still read back
 * through the services, and the clear must remove all records while keeping the registered user.
 */
using Microsoft.Data.Sqlite;
using SolleNix.App.Services;
using SolleNix.Data.Services;
using SolleNix.ViewModels;

namespace SolleNix.Tests;

public class ImportTests
{
    [Fact]
    public async Task LegacyRecordsAreImportedEncryptedAndClearKeepsTheUsers()
    {
        // The legacy file sits in its own temporary folder, so the path with an appended "x" later
        // names a file that does not exist.
        string sdf = Path.Combine(Directory.CreateTempSubdirectory("sollenix").FullName, "hesla.sdf");
        // The using block closes the connection before the import opens the same file.
        using (var legacy = new SqliteConnection($"Data Source={sdf}"))
        {
            legacy.Open();
            using var create = new SqliteCommand("""
                CREATE TABLE Hosting (Web, Klient, Telefon, CmsWeb, CmsJmeno, CmsHeslo, CpWeb, CpJmeno, CpHeslo,
                    FtpServer, FtpJmeno, FtpHeslo, FtpWeb, DbNazev, DbServer, DbJmeno, DbHeslo, DbAdmin, Pop, Smtp, Imap, Poznamka);
                CREATE TABLE Hesla (Nazev, Kategorie, Web, Jmeno, Heslo, Email, Poznamka);
                INSERT INTO Hosting (Web, Klient, FtpServer, FtpHeslo, DbHeslo) VALUES ('firma.cz', 'Firma', 'ftp.firma.cz', 'ftp-tajne', 'db-tajne');
                INSERT INTO Hosting (Web) VALUES ('prazdny.cz');
                INSERT INTO Hesla (Nazev, Jmeno, Heslo) VALUES ('Banka', 'jan', 'banka-tajne'), ('Pošta', NULL, 'posta-tajne');
                """, legacy);
            // The second Hosting row sets only Web and the Pošta row has a NULL Jmeno, so the
            // import has to accept sparse rows; both still count toward the totals of 2 and 2.
            create.ExecuteNonQuery();
        }
        // The user registered here is the single row expected in Uzivatele after the clear.
        var t = TestDb.AtMainPath();
        await new AuthService(t.Context()).RegisterAsync("Jan", "", "jan", "h");
        var crypto = t.Crypto;
        var vm = new ImportViewModel();
        // The lambda captures the crypto service keyed by TestDb, so imported secrets are
        // encrypted with the key the services later decrypt with.
        vm.ImportAction = (sdfPath, db) => SdfImporter.Run(sdfPath, db, crypto);
        vm.ClearDataAction = SdfImporter.ClearAllData;

        await vm.ImportCommand.ExecuteAsync(null);
        Assert.Equal("Nejprve vyberte soubor databáze (.sdf).", vm.ErrorMessage);
        vm.SelectedFilePath = sdf + "x";
        await vm.ImportCommand.ExecuteAsync(null);
        Assert.Equal("Import selhal: SQLite Error 14: 'unable to open database file'.", vm.ErrorMessage);
        // The failed open did not leave a new file at the wrong path.
        Assert.False(File.Exists(vm.SelectedFilePath));
        vm.SelectedFilePath = sdf;
        await vm.ImportCommand.ExecuteAsync(null);
        Assert.Equal(("", "Import dokončen: webové přístupy 2, hesla 2."), (vm.ErrorMessage, vm.ResultMessage));

        // Raw SQL reads the columns as stored, so any plaintext secret would show up as "tajne".
        Assert.DoesNotContain("tajne", t.Raw("SELECT group_concat(FtpHeslo || DbHeslo) FROM WebAccesses"));
        Assert.DoesNotContain("tajne", t.Raw("SELECT group_concat(Heslo) FROM PasswordCredentials"));
        var firma = (await new WebAccessService(t.Context(), crypto).SearchAsync("firma")).Single();
        Assert.Equal(("Firma", "ftp.firma.cz", "ftp-tajne", "db-tajne"), (firma.KlientJmeno, firma.FtpServer, firma.FtpHeslo, firma.DbHeslo));
        var banka = (await new PasswordService(t.Context(), crypto).SearchAsync("banka")).Single();
        Assert.Equal(("jan", "banka-tajne"), (banka.Credentials[0].Jmeno, banka.Credentials[0].Heslo));

        vm.ClearDataCommand.Execute(null);
        Assert.True(vm.IsClearConfirmVisible);
        vm.ConfirmClearCommand.Execute(null);
        // The counts read 0 web accesses, 0 password entries and 1 user.
        Assert.Equal("0|0|1", t.Raw("SELECT (SELECT count(*) FROM WebAccesses) || '|' || (SELECT count(*) FROM PasswordEntries) || '|' || (SELECT count(*) FROM Uzivatele)"));
    }
}
