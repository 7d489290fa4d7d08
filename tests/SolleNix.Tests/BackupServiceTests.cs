/*
 * Checks SqliteBackupService on the application's database path: creating, listing and restoring a
 * backup, and the rotation that trims old backups. Create empties the shared backups directory
 * first, so each test starts from zero files. It also registers the database context in the same
 * way the application does.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SolleNix.App.Services;
using SolleNix.Data;
using SolleNix.Data.Services;

namespace SolleNix.Tests;

public class BackupServiceTests
{
    /// <summary>The backup service over the App's database path, with the context registered as App registers it.</summary>
    public static SqliteBackupService Create(TestDb t)
    {
        // The backups directory is shared across tests, so leftover files are removed.
        foreach (var f in Directory.GetFiles(SqliteBackupService.BackupsDir)) File.Delete(f);
        var services = new ServiceCollection()
            .AddDbContext<AppDbContext>(o => o.UseSqlite($"Data Source={t.Path}"), ServiceLifetime.Transient, ServiceLifetime.Scoped)
            .BuildServiceProvider();
        return new SqliteBackupService(services);
    }

    [Fact]
    public async Task BackupIsCreatedListedAndRestored()
    {
        var t = TestDb.AtMainPath();
        var backups = Create(t);
        var auth = new AuthService(t.Context());
        await auth.RegisterAsync("Jan", "", "jan", "h");

        string path = await backups.CreateBackupAsync("ruční záloha!");
        await auth.RegisterAsync("Eva", "", "eva", "h");
        var listed = Assert.Single(await backups.ListBackupsAsync());
        // The reason given as "ruční záloha!" is listed without the space or the exclamation mark,
        // with its accented letters kept.
        Assert.Equal((path, "ručnízáloha"), (listed.Path, listed.Reason));

        // Yesterday's earlier backup, which the rotation after the pre-restore backup would drop.
        File.SetLastWriteTime(path, DateTime.Today.AddDays(-1).AddHours(9));
        File.SetLastWriteTime(await backups.CreateBackupAsync("pozdejsi"), DateTime.Today.AddDays(-1).AddHours(10));
        Assert.True(await backups.RestoreAsync(path));
        // The restore brings back the single user registered before the first backup.
        Assert.Equal("jan", t.Raw("SELECT group_concat(Login) FROM Uzivatele"));
        // After the restore the list holds three reasons: the later backup, the backup made
        // automatically before restoring, and the original one.
        Assert.Equal(["pozdejsi", "pre-restore", "ručnízáloha"], (await backups.ListBackupsAsync()).Select(b => b.Reason).Order());
    }

    [Fact]
    public async Task RotationKeepsTodayAndTheNewestOfTenEarlierDays()
    {
        var backups = Create(TestDb.AtMainPath());
        // Days 0 to 12 with two files each make 26 empty files, dated by their last-write time.
        for (int day = 0; day <= 12; day++)
            for (int hour = 1; hour <= 2; hour++)
            {
                string f = Path.Combine(SqliteBackupService.BackupsDir, $"heslar-backup-d{day:00}-h{hour}.zip");
                File.WriteAllText(f, "");
                File.SetLastWriteTime(f, DateTime.Today.AddDays(-day).AddHours(hour));
            }

        await backups.ApplyRotationAsync();

        // Expected: both of today's files, plus only the later file of each of days 1 to 10 (12 in
        // total); days 11 and 12 are dropped.
        var expected = new[] { "d00-h1", "d00-h2" }.Concat(Enumerable.Range(1, 10).Select(d => $"d{d:00}-h2"));
        Assert.Equal(expected.Select(n => $"heslar-backup-{n}.zip"), (await backups.ListBackupsAsync()).Select(b => b.FileName).Order());
    }
}
