/*
 * Checks the data services against test databases: sign-in lockout and deactivation, encryption of
 * stored passwords with search, settings with defaults, licence activation and clearing, the
 * schema migrator on an old database, and the crypto service. RefusingVerifyClient stands in for
 * the licence server and counts its calls, so a test can show when a request is never sent. Raw
 * SQL through TestDb reads the stored values directly, bypassing the services.
 */
using Microsoft.Data.Sqlite;
using SolleNix.App.Services;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;
using SolleNix.Data.Services;

namespace SolleNix.Tests;

/// <summary>A licence server double that refuses every key and counts the calls.</summary>
public class RefusingVerifyClient : ILicenseVerifyClient
{
    /// <summary>
    /// Public so tests can assert how many times the server was asked.
    /// </summary>
    public int Calls;
    public Task<LicenseVerifyResult> VerifyAsync(string email, string key)
    {
        Calls++;
        return Task.FromResult(new LicenseVerifyResult(false, "Klíč není platný.", null));
    }
}

public class DataServiceTests
{
    [Fact]
    public async Task SignInLocksAfterFiveWrongPasswordsAndRefusesDeactivated()
    {
        var t = new TestDb();
        var auth = new AuthService(t.Context());
        var jan = await auth.RegisterAsync("Jan", "Novák", "jan", "heslo-jan");
        var eva = await auth.RegisterAsync("Eva", "Malá", "eva", "heslo-eva");

        Assert.Equal(jan.Id, (await auth.LoginAsync("jan", "heslo-jan")).User!.Id);
        // An unknown login fails with its own message, separate from a wrong password.
        Assert.Equal("Neplatné přihlašovací jméno.", (await auth.LoginAsync("nikdo", "x")).Error);
        for (int i = 1; i <= 4; i++)
            Assert.Equal($"Neplatné heslo. Zbývá {5 - i} pokusů.", (await auth.LoginAsync("jan", "spatne")).Error);
        // The fifth wrong password locks the account.
        Assert.Contains("zamčen", (await auth.LoginAsync("jan", "spatne")).Error);
        var locked = await auth.LoginAsync("jan", "heslo-jan");
        Assert.Null(locked.User);
        // Once locked, even the correct password is refused.
        Assert.StartsWith("Účet je zamčený.", locked.Error);

        await auth.DeactivateUserAsync(eva.Id);
        // A fresh AuthService returns no user and the deactivation message.
        Assert.Equal((null, "Účet je deaktivován."), await new AuthService(t.Context()).LoginAsync("eva", "heslo-eva"));
    }

    [Fact]
    public async Task WebAccessAndPaymentPasswordsAreEncryptedAtRestAndSearchable()
    {
        var t = new TestDb();
        var web = new WebAccessService(t.Context(), t.Crypto);
        var firma = await web.CreateAsync(new WebAccess { Web = "firma.cz", FtpHeslo = "ftp-tajne", DbHeslo = "db-tajne" });
        var jiny = await web.CreateAsync(new WebAccess { Web = "jiny.cz", Tagy = "Eshop" });
        // The reads and the update exercise the decrypt and re-encrypt paths before the raw check
        // below.
        await web.GetByIdAsync(firma.Id);
        await web.UpdateAsync(jiny);
        var pay = new RecurringPaymentService(t.Context(), t.Crypto);
        var p = await pay.CreateAsync(new RecurringPayment { Nazev = "Hosting", Heslo = "plat-tajne" });
        var domena = await pay.CreateAsync(new RecurringPayment { Nazev = "Doména", Heslo = "plat-druhe" });
        await pay.GetByIdAsync(domena.Id);
        p.Heslo = "plat-nove";
        await pay.UpdateAsync(p);

        // The raw columns hold no plaintext password.
        Assert.DoesNotContain("tajne", t.Raw("SELECT FtpHeslo || DbHeslo FROM WebAccesses"));
        Assert.DoesNotContain("plat", t.Raw("SELECT group_concat(Heslo) FROM RecurringPayments"));
        // Search ignores case, and the result comes back decrypted.
        var found = Assert.Single(await new WebAccessService(t.Context(), t.Crypto).SearchAsync("FIRMA"));
        Assert.Equal("ftp-tajne", found.FtpHeslo);
        // Tags are searched too, ignoring case.
        Assert.Equal("jiny.cz", Assert.Single(await web.SearchAsync("eshop")).Web);
        Assert.Equal("plat-nove", Assert.Single(await new RecurringPaymentService(t.Context(), t.Crypto).SearchAsync("host")).Heslo);
        // Password text is not searchable.
        Assert.Empty(await pay.SearchAsync("plat-nove"));
    }

    [Fact]
    public async Task SettingsAreReadBackWithDefaults()
    {
        var t = new TestDb();
        var settings = new SettingsService(t.Context());
        await settings.SetAsync("Motiv", "tmavý");
        // Setting the same key twice overwrites it; the check below finds one row.
        await settings.SetAsync("Motiv", "světlý");
        await settings.SetBoolAsync("AutoZaloha", true);

        var fresh = new SettingsService(t.Context());
        Assert.Equal("světlý", await fresh.GetAsync("Motiv"));
        // A missing key returns the default given.
        Assert.Equal("x", await fresh.GetAsync("Chybi", "x"));
        Assert.True(await fresh.GetBoolAsync("AutoZaloha"));
        Assert.True(await fresh.GetBoolAsync("Chybi", true));
        Assert.Equal("1", t.Raw("SELECT count(*) FROM AppSettings WHERE Klic = 'Motiv'"));
    }

    [Fact]
    public async Task LicenceIsRefusedByTheServerBlankInputIsNotSentAndClearDropsIt()
    {
        var t = new TestDb();
        var client = new RefusingVerifyClient();
        var licence = new LicenseService(t.Context(), client);

        // A blank e-mail is refused before any server call.
        Assert.Equal((false, "Vyplňte email i licenční klíč."), await licence.ActivateAsync(" ", "KEY"));
        Assert.Equal(0, client.Calls);
        Assert.Equal((false, "Klíč není platný."), await licence.ActivateAsync("a@b.cz", "KEY"));
        Assert.Equal(1, client.Calls);
        Assert.False(licence.IsPremium);
        // A refused key stores no licence row.
        Assert.Equal("0", t.Raw("SELECT count(*) FROM Licenses"));

        // A licence row the test writes itself; clearing it must turn premium off.
        using (var db = t.Context())
        {
            db.Licenses.Add(new LicenseInfo { Email = "a@b.cz", LicenseKey = "K", IsValid = true });
            db.SaveChanges();
        }
        // LoadAsync picks up the row written directly, which turns premium on.
        await licence.LoadAsync();
        Assert.True(licence.IsPremium);
        int changes = 0;
        licence.PremiumChanged += (_, _) => changes++;
        await licence.ClearAsync();
        Assert.False(licence.IsPremium);
        // Clearing raises PremiumChanged once and deletes the row.
        Assert.Equal(1, changes);
        Assert.Equal("0", t.Raw("SELECT count(*) FROM Licenses"));
    }

    [Fact]
    public void SchemaMigratorAddsTheLaterColumnsToAnOldDatabase()
    {
        // The old database lacks later columns and has no RecurringPayments table.
        string path = Path.Combine(Directory.CreateTempSubdirectory("sollenix").FullName, "old.db");
        using (var c = new SqliteConnection($"Data Source={path}"))
        {
            c.Open();
            using var cmd = c.CreateCommand();
            cmd.CommandText = """
                CREATE TABLE WebAccesses (Id INTEGER PRIMARY KEY, Web TEXT NOT NULL DEFAULT '');
                CREATE TABLE PasswordEntries (Id INTEGER PRIMARY KEY, Nazev TEXT NOT NULL DEFAULT '');
                CREATE TABLE PasswordCredentials (Id INTEGER PRIMARY KEY, Heslo TEXT NOT NULL DEFAULT '');
                CREATE TABLE SecurityNotes (Id INTEGER PRIMARY KEY, Nazev TEXT NOT NULL DEFAULT '');
                CREATE TABLE Uzivatele (Id INTEGER PRIMARY KEY, Login TEXT NOT NULL DEFAULT '');
                INSERT INTO Uzivatele (Login) VALUES ('jan');
                """;
            cmd.ExecuteNonQuery();
        }
        // Opening the file through TestDb is what brings in the missing columns checked below.
        var t = new TestDb(path);

        Assert.Equal("SectionsJson,DatumUpravy", t.Raw("SELECT group_concat(name) FROM pragma_table_info('WebAccesses') WHERE name IN ('SectionsJson','DatumUpravy')"));
        Assert.Equal("Text", t.Raw("SELECT name FROM pragma_table_info('PasswordEntries') WHERE name = 'Text'"));
        Assert.Equal("Email", t.Raw("SELECT name FROM pragma_table_info('PasswordCredentials') WHERE name = 'Email'"));
        Assert.Equal("SluzbaUrl", t.Raw("SELECT name FROM pragma_table_info('SecurityNotes') WHERE name = 'SluzbaUrl'"));
        // The existing user row gets 0 failed attempts.
        Assert.Equal("0", t.Raw("SELECT FailedLoginAttempts FROM Uzivatele"));
        // The missing table is created with a default of 14 for its notice-days column.
        Assert.Equal("14", t.Raw("SELECT dflt_value FROM pragma_table_info('RecurringPayments') WHERE name = 'UpozorneniDnuPredem'"));
    }

    [Fact]
    public void CryptoRoundTripsAndLeavesForeignTextAlone()
    {
        var crypto = new CryptoService();
        // Encrypting before a master key is set throws.
        Assert.Throws<InvalidOperationException>(() => crypto.Encrypt("x"));
        crypto.SetMasterKey("klic-a");
        string cipher = crypto.Encrypt("Příliš žluťoučký kůň");

        // The same text encrypts to a different cipher each time.
        Assert.NotEqual(cipher, crypto.Encrypt("Příliš žluťoučký kůň"));
        Assert.Equal("Příliš žluťoučký kůň", crypto.Decrypt(cipher));
        // An empty string stays empty both ways.
        Assert.Equal("", crypto.Encrypt(""));
        Assert.Equal("", crypto.Decrypt(""));
        // Text that is not a cipher is returned unchanged.
        Assert.Equal("stare-heslo", crypto.Decrypt("stare-heslo"));
        crypto.SetMasterKey("klic-b");
        // With another key the cipher cannot be decrypted and is returned as it was.
        Assert.Equal(cipher, crypto.Decrypt(cipher));
    }
}
