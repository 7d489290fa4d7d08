/*
 * Checks that PasswordService stores every credential's Heslo encrypted yet hands plaintext back.
 * The plaintext comes back both on the entity returned by CreateAsync and on a later read through
 * a fresh service and context. The second test interleaves reads and writes on one service
 * instance, and the table must still never hold any of the plaintext values.
 */
using SolleNix.Core.Entities;
using SolleNix.Data.Services;

namespace SolleNix.Tests;

public class PasswordServiceTests
{
    [Fact]
    public async Task EntryWithTwoCredentialsIsStoredEncryptedAndReadBack()
    {
        var t = new TestDb();
        var svc = new PasswordService(t.Context(), t.Crypto);
        var entry = await svc.CreateAsync(new PasswordEntry
        {
            Nazev = "Banka",
            Credentials = { new() { Jmeno = "jan", Heslo = "tajne-1" }, new() { Jmeno = "eva", Heslo = "tajne-2" } }
        });

        Assert.Equal("tajne-1", entry.Credentials[0].Heslo);
        Assert.DoesNotContain("tajne", t.Raw("SELECT group_concat(Heslo) FROM PasswordCredentials"));
        // A new service with its own context makes the read come from the database, not from the
        // entity created above.
        var read = await new PasswordService(t.Context(), t.Crypto).GetByIdAsync(entry.Id);
        // Ordering by Id keeps the check independent of the order the credentials are loaded in.
        Assert.Equal(["tajne-1", "tajne-2"], read!.Credentials.OrderBy(c => c.Id).Select(c => c.Heslo));
    }

    [Fact]
    public async Task ReadingThenWritingOnOneServiceLeavesNoPlaintext()
    {
        var t = new TestDb();
        var svc = new PasswordService(t.Context(), t.Crypto);
        await svc.CreateAsync(new PasswordEntry { Nazev = "A", Credentials = { new() { Heslo = "prvni" } } });
        await svc.GetAllAsync();
        await svc.GetByIdAsync(1);
        await svc.CreateAsync(new PasswordEntry { Nazev = "B", Credentials = { new() { Heslo = "druhe" } } });
        // Entry 2 is B, since A was created first and is read back as id 1.
        await svc.AddCredentialAsync(2, new PasswordCredential { Heslo = "treti" });
        // An entry with no credentials at all.
        await svc.CreateAsync(new PasswordEntry { Nazev = "C" });

        Assert.DoesNotContain("prvni", t.Raw("SELECT group_concat(Heslo) FROM PasswordCredentials"));
        Assert.DoesNotContain("druhe", t.Raw("SELECT group_concat(Heslo) FROM PasswordCredentials"));
        Assert.DoesNotContain("treti", t.Raw("SELECT group_concat(Heslo) FROM PasswordCredentials"));
    }
}
