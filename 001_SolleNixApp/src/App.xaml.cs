/*
 * Starts the WPF app by building a dependency-injection container, which it stores in the static
 * Services property for later lookups. It then creates and migrates the SQLite schema and shows
 * the login window. Once login sets a user, the crypto service gets its master key from the
 * password and the license is loaded. The main window is then shown and background work starts:
 * loading ads, an auto-backup, a six-hour online license check and an eight-second ad rotation.
 * Callbacks assigned to singleton view models launch the external updater or restart the app after
 * a restore.
 */
using SolleNix.App.Services;
using SolleNix.App.Views;
using SolleNix.Core.Services;
using SolleNix.Data;
using SolleNix.Data.Services;
using SolleNix.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

using System.Windows;

namespace SolleNix.App;

public partial class App : Application
{
    /// <summary>
    /// Holds the periodic online license check that AfterLoginAsync creates.
    /// </summary>
    private System.Windows.Threading.DispatcherTimer? _licenseVerifyTimer;

    /// <summary>
    /// Set once in OnStartup and null before that, which is why later code dereferences it with the
    /// null-forgiving operator.
    /// </summary>
    public static IServiceProvider? Services { get; private set; }

    /// <summary>
    /// An async void override, so exceptions after the first await are not returned to any caller.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // View models call these static delegates for remote error reports and clipboard writes,
        // so they are set before any view model is resolved.
        SolleNix.ViewModels.Base.ViewModelBase.RemoteErrorCallback = (ex, ctx) =>
            SolleNix.App.Services.RemoteErrorLogger.Report(ex, ctx);
        SolleNix.ViewModels.Base.ViewModelBase.ClipboardCallback = text =>
        {
            // Clipboard failures are swallowed, for example when another process holds the
            // clipboard, so a copy never throws into the view model.
            try { System.Windows.Clipboard.SetText(text); } catch { }
        };

        // Logs the error to file and remotely, then shows its message with the log path. Setting
        // Handled keeps the app running instead of letting the exception terminate it.
        DispatcherUnhandledException += (_, ex) =>
        {
            FileLogger.Error("Unhandled dispatcher exception", ex.Exception);
            SolleNix.App.Services.RemoteErrorLogger.Report(ex.Exception, "DispatcherUnhandledException");
            MessageBox.Show(
                $"Neočekávaná chyba: {ex.Exception.Message}\n\nLog: {FileLogger.LogFilePath}",
                "Chyba", MessageBoxButton.OK, MessageBoxImage.Error);
            ex.Handled = true;
        };

        var services = new ServiceCollection();

        // The database file lives in the executable's own directory.
        string dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SolleNix.db");
        // Both the context and its options are registered with non-singleton lifetimes, so no
        // AppDbContext instance is shared process-wide.
        services.AddDbContext<AppDbContext>(options =>
            options.UseSqlite($"Data Source={dbPath}"), ServiceLifetime.Transient, ServiceLifetime.Scoped);

        // As a singleton, the crypto service keeps the master key set at login, and every
        // transient service that resolves it sees that key.
        services.AddSingleton<ICryptoService, CryptoService>();
        services.AddTransient<IAuthService, AuthService>();
        services.AddTransient<IWebAccessService, WebAccessService>();
        services.AddTransient<IPasswordService, PasswordService>();
        services.AddTransient<ISecurityNoteService, SecurityNoteService>();
        services.AddTransient<IRecurringPaymentService, RecurringPaymentService>();
        services.AddTransient<ISettingsService, SettingsService>();

        // The HTTP clients, license and backup services live as single instances for the whole
        // process.
        services.AddSingleton<IUpdateService, Services.HttpUpdateService>();
        services.AddSingleton<IAdsService, Services.HttpAdsService>();
        services.AddSingleton<ILicenseVerifyClient, Services.HttpLicenseVerifyClient>();
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<IBackupService, Services.SqliteBackupService>();

        services.AddTransient<LoginViewModel>();
        services.AddTransient<DashboardViewModel>();
        services.AddTransient<WebAccessViewModel>();
        services.AddTransient<PasswordsViewModel>();
        services.AddTransient<SecurityViewModel>();
        services.AddTransient<RecurringPaymentsViewModel>();
        services.AddTransient<ToolsViewModel>();
        // A factory is needed because ImportViewModel receives its import and clear-data actions
        // as delegates. The import delegate captures the shared crypto singleton.
        services.AddTransient<ImportViewModel>(sp =>
        {
            var vm = new ImportViewModel();
            var crypto = sp.GetRequiredService<ICryptoService>();
            vm.ImportAction = (sdfPath, db) => SdfImporter.Run(sdfPath, db, crypto);
            vm.ClearDataAction = SdfImporter.ClearAllData;
            return vm;
        });
        services.AddTransient<UserManagementViewModel>();
        // These are singletons, so the callbacks AfterLoginAsync and WireBackupCallbacks assign
        // reach whatever resolves them later.
        services.AddSingleton<SettingsViewModel>();
        services.AddSingleton<UpdateDialogViewModel>();
        services.AddSingleton<MainViewModel>();

        Services = services.BuildServiceProvider();

        // The schema is prepared inside a scope before any window opens. EnsureCreated leaves an
        // existing database as it is, and the context is then passed to SchemaMigrator.RunAll.
        using (var scope = Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            context.Database.EnsureCreated();
            SchemaMigrator.RunAll(context);
        }

        FileLogger.Info("Application starting");

        await ShowLoginAsync();
    }

    /// <summary>
    /// Returns at once. The rest of the startup flow runs from the PropertyChanged handler when
    /// login succeeds.
    /// </summary>
    private Task ShowLoginAsync()
    {
        var loginVm = Services!.GetRequiredService<LoginViewModel>();
        var loginWindow = new LoginView { DataContext = loginVm };

        // Acts only when LoggedInUser becomes non-null. The master key is set before
        // AfterLoginAsync, so services used by the main window already have it.
        loginVm.PropertyChanged += async (_, args) =>
        {
            if (args.PropertyName == nameof(LoginViewModel.LoggedInUser) && loginVm.LoggedInUser != null)
            {
                var cryptoSvc = Services!.GetRequiredService<ICryptoService>();
                cryptoSvc.SetMasterKey(loginVm.Password);
                await AfterLoginAsync();
                // The login window closes only after the main window has been shown.
                loginWindow.Close();
            }
        };

        // Not awaited, so the window appears while initialization continues.
        loginVm.InitializeAsync();
        loginWindow.Show();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The license load is awaited before the main window is built; the later background tasks are
    /// started without awaiting them.
    /// </summary>
    private async Task AfterLoginAsync()
    {
        var licenseService = Services!.GetRequiredService<ILicenseService>();
        await licenseService.LoadAsync();

        var mainVm = Services!.GetRequiredService<MainViewModel>();

        // The update dialog invokes this with the path of an already downloaded ZIP.
        mainVm.UpdateDialog.LaunchUpdaterAction = zipPath =>
        {
            var appDir = AppDomain.CurrentDomain.BaseDirectory;
            var installedUpdater = Path.Combine(appDir, "tools", "updater", "SolleNix.Updater.exe");

            // Without an installed updater the failure is only logged and the app keeps running.
            if (!File.Exists(installedUpdater))
            {
                FileLogger.Error("Updater not found at " + installedUpdater);
                return;
            }

            // Copy updater + tools to a temp location so the installed copy
            // can be replaced by the update without locking ourselves out.
            string updaterDir = Path.GetDirectoryName(installedUpdater)!;
            // The first eight hex characters of a new GUID give a fresh folder on each launch,
            // e.g. SolleNix-Updater-3f9a1c2e.
            string tempDir = Path.Combine(
                Path.GetTempPath(),
                "SolleNix-Updater-" + Guid.NewGuid().ToString("N")[..8]);
            Directory.CreateDirectory(tempDir);

            // Copies only the top-level files of the updater folder; subfolders are not copied.
            foreach (var file in Directory.GetFiles(updaterDir))
                File.Copy(file, Path.Combine(tempDir, Path.GetFileName(file)), overwrite: true);

            string tempUpdaterExe = Path.Combine(tempDir, "SolleNix.Updater.exe");

            // Write args to a file instead of passing multiple quoted args.
            // Arg 1: PID of our process.
            // Arg 2: ZIP path (downloaded by main app, not the updater).
            // Arg 3: target directory (our install directory).
            string argsFile = Path.Combine(tempDir, "update-args.txt");
            // Writes three newline-separated lines in order: process id, ZIP path, install
            // directory.
            File.WriteAllText(argsFile,
                $"{Environment.ProcessId}\n{zipPath}\n{appDir}",
                System.Text.Encoding.UTF8);

            FileLogger.Info($"Launching updater from temp: {tempUpdaterExe}, args in {argsFile}");

            System.Diagnostics.Process.Start(tempUpdaterExe, $"--argsfile \"{argsFile}\"");
            // Exits right after the launch, so this process no longer runs from the install
            // directory the updater targets.
            Environment.Exit(0);
        };

        WireBackupCallbacks();

        var mainWindow = new MainWindow { DataContext = mainVm };
        MainWindow = mainWindow;
        mainWindow.Show();

        // Fire-and-forget; its result is not observed.
        _ = mainVm.LoadAdsAsync();

        // Runs on the thread pool so the backup does not block the UI. Failures are only logged.
        _ = Task.Run(async () =>
        {
            try
            {
                FileLogger.Info("Auto-backup: start");
                var backups = Services!.GetRequiredService<IBackupService>();
                await backups.EnsureAutoBackupAsync();
                FileLogger.Info("Auto-backup: done");
            }
            catch (Exception ex)
            {
                FileLogger.Error("Auto-backup failed", ex);
            }
        });

        // The first check fires six hours after login, not immediately.
        _licenseVerifyTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromHours(6) };
        _licenseVerifyTimer.Tick += async (_, _) => await licenseService.VerifyOnlineAsync();
        _licenseVerifyTimer.Start();

        // Kept only in a local variable; it advances the banner ad every eight seconds.
        var adsTimer = new System.Windows.Threading.DispatcherTimer { Interval = System.TimeSpan.FromSeconds(8) };
        adsTimer.Tick += (_, _) => mainVm.RotateAd();
        adsTimer.Start();
    }

    /// <summary>
    /// The restart action relaunches the current executable and then exits. The exit happens
    /// whether or not the relaunch succeeded.
    /// </summary>
    private void WireBackupCallbacks()
    {
        var settingsVm = Services!.GetRequiredService<SettingsViewModel>();

        settingsVm.AfterRestoreRestartAction = () =>
        {
            try
            {
                // MainModule can be null, and a missing or empty path skips the relaunch.
                var exe = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName;
                if (!string.IsNullOrEmpty(exe))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = exe,
                        UseShellExecute = true
                    });
                }
            }
            catch (Exception ex)
            {
                FileLogger.Error("Restart after restore failed", ex);
            }

            Environment.Exit(0);
        };
    }
}
