/*
 * Drives each record screen's view model through its commands against a SQLite test database,
 * using the shared RunCrud helper. Raw SQL then shows that secrets are stored encrypted and that
 * screen-side shapes, such as credential rows, section fields and note types, land in the expected
 * columns. GatedNotes holds search answers until the test releases them, which lets an older
 * search finish last. The dashboard test seeds payments around the notice window and checks the
 * counts and the listed payments.
 */
using SolleNix.Core.Entities;
using SolleNix.Core.Services;
using SolleNix.Data.Services;
using SolleNix.ViewModels;
using SolleNix.ViewModels.Base;

namespace SolleNix.Tests;

public class RecordScreenTests
{
    /// <summary>
    /// Through the commands: two new records saved, a search that narrows, an edit of the first and
    /// the delete of the second with its confirmation.
    /// </summary>
    private static async Task RunCrud<T>(CrudListViewModel<T> vm, Action<T, string> fill, Action<T> edit, Func<T, string> name)
        where T : class
    {
        // Loads the empty list before any record exists.
        await vm.InitializeAsync();
        foreach (var n in new[] { "Alfa", "Beta" })
        {
            vm.NewItemCommand.Execute(null);
            fill(vm.EditItem!, n);
            await vm.SaveCommand.ExecuteAsync(null);
            // After a save the saved record becomes the selected item.
            Assert.Equal(n, name(vm.SelectedItem!));
        }
        // Newest first: Beta, saved second, is listed above Alfa.
        Assert.Equal(["Beta", "Alfa"], vm.Items.Select(name));

        // Setting SearchText alone filters Items, and "BET" matches Beta regardless of case.
        vm.SearchText = "BET";
        Assert.Equal("Beta", name(Assert.Single(vm.Items)));
        // Restores both items so that Single can find Alfa below.
        vm.ClearSearchCommand.Execute(null);

        vm.SelectedItem = vm.Items.Single(x => name(x) == "Alfa");
        vm.EditSelectedCommand.Execute(null);
        edit(vm.EditItem!);
        await vm.SaveCommand.ExecuteAsync(null);

        vm.SelectedItem = vm.Items.Single(x => name(x) == "Beta");
        // Delete only shows the confirmation; the record goes on ConfirmDeleteCommand.
        vm.DeleteItemCommand.Execute(null);
        Assert.True(vm.IsDeleteConfirmVisible);
        await vm.ConfirmDeleteCommand.ExecuteAsync(null);
        Assert.Equal("Alfa", name(Assert.Single(vm.Items)));
        Assert.Equal("", vm.ErrorMessage);
    }

    [Fact]
    public async Task PasswordsScreenEditsAnEntryWithItsCredentials()
    {
        var t = new TestDb();
        var vm = new PasswordsViewModel(new PasswordService(t.Context(), t.Crypto));
        // A new item must already offer one credential row. The edit removes that row, adds a
        // fresh one and fills it, so the stored entry ends with exactly one credential.
        await RunCrud(vm, (e, n) => { e.Nazev = n; vm.EditCredentials[0].Heslo = n + "-heslo"; }, e =>
        {
            vm.RemoveCredentialCommand.Execute(vm.EditCredentials[0]);
            vm.AddCredentialCommand.Execute(null);
            vm.EditCredentials[0].Heslo = "nove-heslo";
        }, e => e.Nazev);

        // Every password written here contains "heslo" (Alfa-heslo, Beta-heslo, nove-heslo), so
        // its absence shows all were encrypted.
        Assert.DoesNotContain("heslo", t.Raw("SELECT group_concat(Heslo) FROM PasswordCredentials"));
        var stored = (await new PasswordService(t.Context(), t.Crypto).GetAllAsync()).Single();
        Assert.Equal("nove-heslo", Assert.Single(stored.Credentials).Heslo);

        string? copied = null;
        // Replacing the callback lets the copy be observed without a real clipboard.
        ViewModelBase.ClipboardCallback = text => copied = text;
        vm.CopyPasswordCommand.Execute(stored.Credentials[0]);
        Assert.Equal("nove-heslo", copied);
    }

    [Fact]
    public async Task WebAccessScreenWritesSectionFieldsToTheFlatColumns()
    {
        var t = new TestDb();
        var vm = new WebAccessViewModel(new WebAccessService(t.Context(), t.Crypto));
        // Fields are edited through EditSections, found by section type and label, not on the
        // entity itself.
        SectionField Field(string type, string label) =>
            vm.EditSections.Single(s => s.Entry.Type == type).Fields.Single(f => f.Label == label);
        await RunCrud(vm, (e, n) => { e.Web = n; Field("ftp", "Heslo").Value = n + "-ftp"; }, e =>
        {
            // Editing reopens the saved record, so the FTP password comes back decrypted into its
            // field.
            Assert.Equal("Alfa-ftp", Field("ftp", "Heslo").Value);
            Field("db", "Název").Value = "db_alfa";
        }, e => e.Web);

        // DbNazev is stored as typed, while FtpHeslo below is not.
        Assert.Equal("db_alfa", t.Raw("SELECT DbNazev FROM WebAccesses"));
        Assert.DoesNotContain("ftp", t.Raw("SELECT FtpHeslo FROM WebAccesses"));
        Assert.Equal("Alfa-ftp", (await new WebAccessService(t.Context(), t.Crypto).GetAllAsync()).Single().FtpHeslo);
    }

    [Fact]
    public async Task SecurityScreenStoresTheChosenNoteType()
    {
        var t = new TestDb();
        var vm = new SecurityViewModel(new SecurityNoteService(t.Context()));
        Assert.Equal("2FA kód", vm.NoteTypes[1].Value);
        // The note type is saved by key, not by its label; the check below shows key 1 for the
        // "2FA kód" entry.
        await RunCrud(vm, (e, n) => { e.Nazev = n; e.Typ = vm.NoteTypes[1].Key; }, e => e.Obsah = "123 456", e => e.Nazev);

        Assert.Equal("1|123 456", t.Raw("SELECT Typ || '|' || Obsah FROM SecurityNotes"));
    }

    [Fact]
    public async Task RecurringPaymentsScreenKeepsThePasswordEncrypted()
    {
        var t = new TestDb();
        var vm = new RecurringPaymentsViewModel(new RecurringPaymentService(t.Context(), t.Crypto));
        await RunCrud(vm, (e, n) => { e.Nazev = n; e.Heslo = n + "-plat"; }, e => e.Castka = 249.90m, e => e.Nazev);

        // The decimal 249.90m comes back from SQLite as the text "249.9".
        Assert.Equal("249.9", t.Raw("SELECT Castka FROM RecurringPayments"));
        Assert.DoesNotContain("plat", t.Raw("SELECT Heslo FROM RecurringPayments"));
        Assert.Equal("Alfa-plat", (await new RecurringPaymentService(t.Context(), t.Crypto).GetAllAsync()).Single().Heslo);
    }

    /// <summary>Security notes whose search answers only when the test completes that query.</summary>
    private class GatedNotes : ISecurityNoteService
    {
        /// <summary>
        /// Each call to SearchAsync stores a new completion source under its query, so the test
        /// completes each search by its query text.
        /// </summary>
        public readonly Dictionary<string, TaskCompletionSource<List<SecurityNote>>> Searches = new();
        public Task<List<SecurityNote>> SearchAsync(string query) => (Searches[query] = new()).Task;
        /// <summary>
        /// Only counting and searching answer; any other call throws and fails the test.
        /// </summary>
        public Task<int> CountAsync() => Task.FromResult(2);
        public Task<List<SecurityNote>> GetAllAsync() => throw new NotImplementedException();
        public Task<SecurityNote?> GetByIdAsync(int id) => throw new NotImplementedException();
        public Task<SecurityNote> CreateAsync(SecurityNote entity) => throw new NotImplementedException();
        public Task UpdateAsync(SecurityNote entity) => throw new NotImplementedException();
        public Task DeleteAsync(int id) => throw new NotImplementedException();
    }

    [Fact]
    public void AnEarlierSearchAnsweredLastLeavesTheListOfTheLatest()
    {
        // Without a context each load goes on inline as soon as its search is answered.
        SynchronizationContext.SetSynchronizationContext(null);
        var notes = new GatedNotes();
        var vm = new SecurityViewModel(notes);
        vm.SearchText = "a";
        // Each SearchText change starts its own search, so "a" and "ab" are both pending here.
        vm.SearchText = "ab";
        notes.Searches["ab"].SetResult([new SecurityNote { Nazev = "ab" }]);
        // The older "a" search is answered last with two notes; if its answer won, Items would
        // hold two entries instead of one.
        notes.Searches["a"].SetResult([new SecurityNote { Nazev = "a" }, new SecurityNote { Nazev = "ab" }]);

        Assert.Equal("ab", Assert.Single(vm.Items).Nazev);
    }

    [Fact]
    public async Task DashboardCountsRecordsAndListsPaymentsDueWithinTheirWindow()
    {
        var t = new TestDb();
        var payments = new RecurringPaymentService(t.Context(), t.Crypto);
        var today = DateTime.Today;
        // With the default notice, a payment 14 days out is listed and one 15 days out is not.
        await payments.CreateAsync(new RecurringPayment { Nazev = "Brzy", DatumPlatby = today.AddDays(14) });
        await payments.CreateAsync(new RecurringPayment { Nazev = "Pozdě", DatumPlatby = today.AddDays(15) });
        // A past payment and an inactive one are both left out of the upcoming list.
        await payments.CreateAsync(new RecurringPayment { Nazev = "Uplynulá", DatumPlatby = today.AddDays(-1) });
        await payments.CreateAsync(new RecurringPayment { Nazev = "Neaktivní", DatumPlatby = today, Aktivni = false });
        // With zero days' notice, a payment due today is still listed.
        await payments.CreateAsync(new RecurringPayment { Nazev = "Dnes", DatumPlatby = today, UpozorneniDnuPredem = 0 });
        await new PasswordService(t.Context(), t.Crypto).CreateAsync(new PasswordEntry { Nazev = "A" });
        await new SecurityNoteService(t.Context()).CreateAsync(new SecurityNote { Nazev = "B" });

        var vm = new DashboardViewModel(new PasswordService(t.Context(), t.Crypto),
            new WebAccessService(t.Context(), t.Crypto), new SecurityNoteService(t.Context()), payments);
        await vm.InitializeAsync();

        // PaymentCount counts all five payments, including the past and inactive ones.
        Assert.Equal((1, 0, 1, 5), (vm.PasswordCount, vm.WebAccessCount, vm.SecurityNoteCount, vm.PaymentCount));
        // Upcoming payments come soonest first.
        Assert.Equal(["Dnes", "Brzy"], vm.UpcomingPayments.Select(p => p.Nazev));
    }
}
