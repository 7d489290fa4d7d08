using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using SolleNix.App.Services;
using SolleNix.Data;
using SolleNix.Data.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolleNix.Tests;

/// <summary>
/// A SQLite file created as App.OnStartup creates it, and a crypto service keyed as after sign-in.
/// </summary>
public sealed class TestDb
{
    /// <summary>The path App and the backup service use for the database.</summary>
    public static readonly string MainPath = System.IO.Path.Combine(AppContext.BaseDirectory, "SolleNix.db");

    /// <summary>Backups, logs and the ads cache go to a temporary folder instead of the user's local app data.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void UseTemporaryDataFolder() =>
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("sollenix-data").FullName);

    public string Path { get; }
    public CryptoService Crypto { get; } = new();

    public TestDb(string? path = null)
    {
        Path = path ?? System.IO.Path.Combine(Directory.CreateTempSubdirectory("sollenix").FullName, "test.db");
        Crypto.SetMasterKey("Master-heslo-1");
        using var db = Context();
        db.Database.EnsureCreated();
        SchemaMigrator.RunAll(db);
    }

    /// <summary>A new database at the path the App uses, which the backup and import paths need.</summary>
    public static TestDb AtMainPath()
    {
        SqliteConnection.ClearAllPools();
        File.Delete(MainPath);
        return new TestDb(MainPath);
    }

    public AppDbContext Context() =>
        new(new DbContextOptionsBuilder<AppDbContext>().UseSqlite($"Data Source={Path}").Options);

    /// <summary>One column of one row, read past EF, as it is stored.</summary>
    public string Raw(string sql)
    {
        using var db = Context();
        using var cmd = db.Database.GetDbConnection().CreateCommand();
        db.Database.OpenConnection();
        cmd.CommandText = sql;
        return Convert.ToString(cmd.ExecuteScalar()) ?? "";
    }
}
