/*
 * Drives the view models end to end against a test database, a fake update service and a test
 * licence. Sign-in and first-user registration, user management, backup restore with restart,
 * licence refusal, update download, logging, password generation and main-window navigation with
 * ad rotation are each checked. Where a real network service is used, the tests rely on it being
 * unreachable. The ad test temporarily rewrites the ads cache file and then puts it back.
 */
using SolleNix.App.Services;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;
using SolleNix.Data.Services;
using SolleNix.ViewModels;

namespace SolleNix.Tests;

public class AppScreenTests
{
    /// <summary>
    /// Reports a fixed installed version of 1.2.0 and offers the version passed in. It compares
    /// versions with Version.Parse and fakes a download that reports 50 and then 100 before
    /// returning a path that contains the version.
    /// </summary>
    private class FakeUpdates(string remote) : IUpdateService
    {
        public string CurrentVersion => "1.2.0";
        public Task<UpdateInfo?> CheckForUpdateAsync() =>
            Task.FromResult<UpdateInfo?>(new UpdateInfo { Version = remote, Url = "http://localhost/u.zip" });
        public bool IsNewerVersion(UpdateInfo info) => Version.Parse(info.Version) > Version.Parse(CurrentVersion);
        public Task<string?> DownloadUpdateAsync(UpdateInfo info, Action<int>? progress = null)
        {
            progress?.Invoke(50);
            progress?.Invoke(100);
            return Task.FromResult<string?>($"/tmp/SolleNix-{info.Version}.zip");
        }
    }

    /// <summary>A licence whose premium state only the test sets.</summary>
    private class TestLicense : ILicenseService
    {
        public bool IsPremium { get; private set; }
        public LicenseInfo? Current => null;
        public event EventHandler? PremiumChanged;
        /// <summary>
        /// Raises PremiumChanged on every call, which is what the view models subscribe to.
        /// </summary>
        public void SetPremium(bool value) { IsPremium = value; PremiumChanged?.Invoke(this, EventArgs.Empty); }
        public Task LoadAsync() => Task.CompletedTask;
        /// <summary>
        /// Always refuses activation.
        /// </summary>
        public Task<(bool ok, string? error)> ActivateAsync(string email, string key) => Task.FromResult((false, (string?)"ne"));
        public Task<bool> VerifyOnlineAsync() => Task.FromResult(false);
        public Task ClearAsync() => Task.CompletedTask;
    }

    [Fact]
    public async Task FirstRunRegistersAndSignsInThenLaterRunsSignIn()
    {
        var t = new TestDb();
        var vm = new LoginViewModel(new AuthService(t.Context())) { RegLogin = "jan" };
        await vm.InitializeAsync();
        // An empty database counts as the first run.
        Assert.True(vm.IsFirstRun);
        await vm.RegisterFirstUserCommand.ExecuteAsync(null);
        // Registration without a password fails with a validation message.
        Assert.Equal("Vyplňte přihlašovací jméno a heslo.", vm.ErrorMessage);

        vm.RegPassword = "Heslo-123";
        await vm.RegisterFirstUserCommand.ExecuteAsync(null);
        // After registration the user is signed in, and Password holds the password just
        // registered.
        Assert.Equal(("jan", "Heslo-123"), (vm.LoggedInUser?.Login, vm.Password));

        var next = new LoginViewModel(new AuthService(t.Context())) { Login = "jan", Password = "spatne" };
        await next.InitializeAsync();
        // A second login screen on the same database no longer sees a first run.
        Assert.False(next.IsFirstRun);
        await next.LoginUserCommand.ExecuteAsync(null);
        // The first wrong password leaves 4 of the 5 attempts.
        Assert.Equal(("Neplatné heslo. Zbývá 4 pokusů.", null), (next.ErrorMessage, next.LoggedInUser));
        next.Password = "Heslo-123";
        await next.LoginUserCommand.ExecuteAsync(null);
        Assert.Equal("jan", next.LoggedInUser?.Login);
    }

    [Fact]
    public async Task UsersAreAddedPasswordsChangedAndAccountsDeactivated()
    {
        var t = new TestDb();
        var auth = new AuthService(t.Context());
        var vm = new UserManagementViewModel(auth);
        await vm.InitializeAsync();
        // NewItem fills EditItem; the password is set through NewPassword, not on the entity.
        vm.NewItemCommand.Execute(null);
        (vm.EditItem!.Login, vm.EditItem.Email, vm.NewPassword) = ("eva", "eva@firma.cz", "eva-1");
        await vm.SaveCommand.ExecuteAsync(null);
        // Signing in with the new login proves that the e-mail stored by the follow-up update was
        // saved.
        Assert.Equal("eva@firma.cz", (await auth.LoginAsync("eva", "eva-1")).User?.Email);

        (vm.OldPassword, vm.NewPassword) = ("spatne", "eva-2");
        await vm.ChangePasswordCommand.ExecuteAsync(null);
        // With a wrong old password the change is refused and the error is shown.
        Assert.Equal("Staré heslo neodpovídá.", vm.ErrorMessage);
        (vm.OldPassword, vm.NewPassword) = ("eva-1", "eva-2");
        await vm.ChangePasswordCommand.ExecuteAsync(null);
        Assert.NotNull((await auth.LoginAsync("eva", "eva-2")).User);
        vm.NewPassword = "eva-3";
        // Reset replaces the password without the old one.
        await vm.ResetPasswordCommand.ExecuteAsync(null);
        Assert.NotNull((await auth.LoginAsync("eva", "eva-3")).User);

        vm.DeleteItemCommand.Execute(null);
        await vm.ConfirmDeleteCommand.ExecuteAsync(null);
        // A fresh AuthService on the same database sees the account as deactivated.
        Assert.Equal("Účet je deaktivován.", (await new AuthService(t.Context()).LoginAsync("eva", "eva-3")).Error);
        // The deactivated user stays in the list, marked inactive.
        Assert.False(Assert.Single(vm.Items).IsActive);
    }

    [Fact]
    public async Task SettingsRestoreABackupThenRestartAndRefuseABadLicence()
    {
        // The main path is used because the backup service works on the application's database
        // location.
        var t = TestDb.AtMainPath();
        var vm = new SettingsViewModel(BackupServiceTests.Create(t), new LicenseService(t.Context(), new RefusingVerifyClient()));
        int restarts = 0;
        vm.AfterRestoreRestartAction = () => restarts++;
        await new AuthService(t.Context()).RegisterAsync("Jan", "", "jan", "h");
        await vm.CreateBackupCommand.ExecuteAsync(null);
        // The second user is registered after the backup, so a restore must remove it.
        await new AuthService(t.Context()).RegisterAsync("Eva", "", "eva", "h");

        vm.SelectedBackup = Assert.Single(vm.Backups);
        vm.RestoreBackupCommand.Execute(null);
        Assert.True(vm.IsRestoreConfirmVisible);
        await vm.ConfirmRestoreCommand.ExecuteAsync(null);
        // A successful restore calls the restart action exactly once.
        Assert.Equal(1, restarts);
        // Only the login registered before the backup remains.
        Assert.Equal("jan", t.Raw("SELECT group_concat(Login) FROM Uzivatele"));

        (vm.LicenseEmail, vm.LicenseKey) = ("a@b.cz", "KEY");
        await vm.ActivateLicenseCommand.ExecuteAsync(null);
        // The refusal message from RefusingVerifyClient reaches ErrorMessage and premium stays
        // off.
        Assert.Equal(("Klíč není platný.", false), (vm.ErrorMessage, vm.IsPremium));
    }

    [Fact]
    public async Task UpdateDialogDownloadsANewerVersionToTheUpdater()
    {
        string? launched = null;
        var vm = new UpdateDialogViewModel(new FakeUpdates("1.3.0")) { LaunchUpdaterAction = p => launched = p };
        await vm.CheckForUpdateCommand.ExecuteAsync(null);
        // 1.3.0 is newer than the fake's 1.2.0, so the download is enabled.
        Assert.True(vm.IsOpen && vm.IsUpdateAvailable);
        await vm.DownloadUpdateCommand.ExecuteAsync(null);
        Assert.Equal(("/tmp/SolleNix-1.3.0.zip", 100), (launched, vm.DownloadProgress));

        var current = new UpdateDialogViewModel(new FakeUpdates("1.2.0"));
        await current.CheckForUpdateCommand.ExecuteAsync(null);
        Assert.Equal("Máte aktuální verzi 1.2.0.", current.StatusMessage);
        // The vendor's server can't be reached here.
        var failed = new UpdateDialogViewModel(new HttpUpdateService());
        await failed.CheckForUpdateCommand.ExecuteAsync(null);
        Assert.Equal("Kontrola aktualizací selhala.", failed.StatusMessage);
        // After a failed check the download is a no-op.
        await failed.DownloadUpdateCommand.ExecuteAsync(null);
        Assert.False(failed.IsUpdateAvailable);
    }

    [Fact]
    public void OnlyAParsableHigherVersionIsNewer()
    {
        var updates = new HttpUpdateService();
        bool Newer(string version) => updates.IsNewerVersion(new UpdateInfo { Version = version });
        // Only a higher, parsable version counts: 999.0.0 is newer, the current version is not,
        // and text that cannot be parsed is not.
        Assert.Equal((true, false, false), (Newer("999.0.0"), Newer(updates.CurrentVersion), Newer("nová")));
    }

    [Fact]
    public void ErrorsAreLoggedWithTheException()
    {
        FileLogger.Error("Zálohu nelze vytvořit", new IOException("Disk je plný."));
        // The log entry holds the level and message, then the exception's type and message on the
        // next line.
        Assert.Contains("ERROR Zálohu nelze vytvořit" + Environment.NewLine + "System.IO.IOException: Disk je plný.",
            File.ReadAllText(FileLogger.LogFilePath));
    }

    [Fact]
    public void GeneratorMakesAPasswordOfTheChosenLengthAndCopiesIt()
    {
        string? copied = null;
        var vm = new ToolsViewModel { PasswordLength = 24, CopyToClipboard = p => copied = p };
        vm.GeneratePasswordCommand.Execute(null);
        vm.CopyPasswordCommand.Execute(null);
        // The copied password has the requested 24 characters.
        Assert.Equal(24, copied?.Length);
        vm.GeneratePasswordCommand.Execute(null);
        // A second generation differs from the first.
        Assert.NotEqual(copied, vm.GeneratedPassword);
    }

    [Fact]
    public async Task MainWindowNavigatesAndRotatesAdsOnlyWhileNotPremium()
    {
        var t = new TestDb();
        var license = new TestLicense();
        var passwords = new PasswordService(t.Context(), t.Crypto);
        await passwords.CreateAsync(new PasswordEntry { Nazev = "Banka" });
        var webAccess = new WebAccessService(t.Context(), t.Crypto);
        var notes = new SecurityNoteService(t.Context());
        var payments = new RecurringPaymentService(t.Context(), t.Crypto);
        var auth = new AuthService(t.Context());
        var vm = new MainViewModel(license, new HttpAdsService(), new UpdateDialogViewModel(new HttpUpdateService()),
            new DashboardViewModel(passwords, webAccess, notes, payments), new PasswordsViewModel(passwords),
            new WebAccessViewModel(webAccess), new SecurityViewModel(notes), new RecurringPaymentsViewModel(payments),
            new ToolsViewModel(), new ImportViewModel(), new UserManagementViewModel(auth),
            new SettingsViewModel(BackupServiceTests.Create(t), license));

        // The dashboard is shown first and counts the single password stored above.
        Assert.Equal(1, Assert.IsType<DashboardViewModel>(vm.CurrentViewModel).PasswordCount);
        await vm.NavigateCommand.ExecuteAsync(AppSection.Passwords);
        Assert.Equal("Banka", Assert.Single(Assert.IsType<PasswordsViewModel>(vm.CurrentViewModel).Items).Nazev);

        license.SetPremium(true);
        await vm.LoadAdsAsync();
        // While premium is on, loading ads leaves no current ad.
        Assert.Null(vm.CurrentAd);
        // The ads server can't be reached here, so the banners come from the cache file.
        string cache = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolleNix", "ads-cache.json");
        // The existing cache content is kept and written back below, so running the test does not
        // lose it.
        string? before = File.Exists(cache) ? File.ReadAllText(cache) : null;
        Directory.CreateDirectory(Path.GetDirectoryName(cache)!);
        File.WriteAllText(cache, """{"ads":[{"title":"A"},{"title":"B"}],"stripeCheckoutUrl":"https://localhost/checkout"}""");
        // Turning premium off starts ad loading in the background; the loop polls every 50 ms for
        // up to 200 rounds, about 10 seconds.
        license.SetPremium(false);
        for (int i = 0; vm.CurrentAd == null && i < 200; i++) await Task.Delay(50);
        if (before == null) File.Delete(cache); else File.WriteAllText(cache, before);
        Assert.Equal(("A", "https://localhost/checkout"), (vm.CurrentAd?.Title, vm.StripeCheckoutUrl));
        vm.RotateAd();
        Assert.Equal("B", vm.CurrentAd?.Title);
        // Rotation wraps from the last ad back to the first.
        vm.RotateAd();
        Assert.True(vm.IsBannerVisible);
        Assert.Equal("A", vm.CurrentAd?.Title);

        license.SetPremium(true);
        // Premium hides the banner and stops rotation from advancing.
        Assert.False(vm.IsBannerVisible);
        vm.RotateAd();
        Assert.Equal("A", vm.CurrentAd?.Title);
    }
}
