/*
 * Brings an existing SQLite database up to the current schema at runtime. It creates the
 * RecurringPayments table if it is absent, then adds columns one at a time with ALTER TABLE ADD
 * COLUMN. Every step can be repeated: CREATE TABLE IF NOT EXISTS does nothing on rerun, and a
 * duplicate-column error is treated as success. Other failures are logged and swallowed per step,
 * so one failing column does not stop the ones after it.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.Sqlite;
using SolleNix.Data;

namespace SolleNix.App.Services;

public static class SchemaMigrator
{
    /// <summary>
    /// The table is created first, so columns for it could be ensured afterwards. New columns are
    /// added by appending another EnsureColumn call here.
    /// </summary>
    public static void RunAll(AppDbContext db)
    {
        CreateRecurringPayments(db);
        // SQLite rejects adding a NOT NULL column without a non-null default; DEFAULT '' also
        // fills every existing row.
        EnsureColumn(db, "WebAccesses", "DocasnaAdresa", "TEXT NOT NULL DEFAULT ''");
        EnsureColumn(db, "WebAccesses", "WebMailServer", "TEXT NOT NULL DEFAULT ''");
        EnsureColumn(db, "WebAccesses", "TelefonHosting", "TEXT NOT NULL DEFAULT ''");
        EnsureColumn(db, "WebAccesses", "Poznamka", "TEXT NOT NULL DEFAULT ''");
        EnsureColumn(db, "WebAccesses", "Tagy", "TEXT NOT NULL DEFAULT ''");
        EnsureColumn(db, "WebAccesses", "SectionsJson", "TEXT NOT NULL DEFAULT ''");
        // A nullable column with no default leaves existing rows with NULL.
        EnsureColumn(db, "WebAccesses", "DatumUpravy", "TEXT NULL");

        EnsureColumn(db, "PasswordEntries", "Kategorie", "TEXT NOT NULL DEFAULT ''");
        EnsureColumn(db, "PasswordEntries", "WebUrl", "TEXT NOT NULL DEFAULT ''");
        EnsureColumn(db, "PasswordEntries", "Poznamka", "TEXT NOT NULL DEFAULT ''");
        EnsureColumn(db, "PasswordEntries", "Text", "TEXT NOT NULL DEFAULT ''");
        EnsureColumn(db, "PasswordEntries", "DatumUpravy", "TEXT NULL");

        EnsureColumn(db, "PasswordCredentials", "Popis", "TEXT NOT NULL DEFAULT ''");
        EnsureColumn(db, "PasswordCredentials", "Email", "TEXT NOT NULL DEFAULT ''");
        EnsureColumn(db, "PasswordCredentials", "Poznamka", "TEXT NOT NULL DEFAULT ''");
        EnsureColumn(db, "PasswordCredentials", "DatumUpravy", "TEXT NULL");

        EnsureColumn(db, "SecurityNotes", "SluzbaUrl", "TEXT NOT NULL DEFAULT ''");
        EnsureColumn(db, "SecurityNotes", "Poznamka", "TEXT NOT NULL DEFAULT ''");
        EnsureColumn(db, "SecurityNotes", "DatumUpravy", "TEXT NULL");

        // login lockout (per user)
        EnsureColumn(db, "Uzivatele", "FailedLoginAttempts", "INTEGER NOT NULL DEFAULT 0");
        EnsureColumn(db, "Uzivatele", "LockedUntil", "TEXT NULL");
    }

    private static void CreateRecurringPayments(AppDbContext db)
    {
        try
        {
            // IF NOT EXISTS never alters an existing table, so later changes to RecurringPayments
            // need their own EnsureColumn calls. Castka is stored as TEXT with default '0'.
            db.Database.ExecuteSqlRaw("""
                CREATE TABLE IF NOT EXISTS RecurringPayments (
                    Id INTEGER NOT NULL CONSTRAINT PK_RecurringPayments PRIMARY KEY AUTOINCREMENT,
                    Nazev TEXT NOT NULL DEFAULT '',
                    Sluzba TEXT NOT NULL DEFAULT '',
                    Kategorie TEXT NOT NULL DEFAULT '',
                    Poskytovatel TEXT NOT NULL DEFAULT '',
                    WebUrl TEXT NOT NULL DEFAULT '',
                    SpravaUrl TEXT NOT NULL DEFAULT '',
                    Login TEXT NOT NULL DEFAULT '',
                    Heslo TEXT NOT NULL DEFAULT '',
                    Castka TEXT NOT NULL DEFAULT '0',
                    Mena TEXT NOT NULL DEFAULT 'CZK',
                    Perioda TEXT NOT NULL DEFAULT '',
                    ZpusobPlatby TEXT NOT NULL DEFAULT '',
                    CisloUctu TEXT NOT NULL DEFAULT '',
                    VariabilniSymbol TEXT NOT NULL DEFAULT '',
                    DatumPlatby TEXT NULL,
                    ZacatekPlatnosti TEXT NULL,
                    KonecPlatnosti TEXT NULL,
                    AutomatickeObnoveni INTEGER NOT NULL DEFAULT 1,
                    UpozorneniDnuPredem INTEGER NOT NULL DEFAULT 14,
                    Poznamka TEXT NOT NULL DEFAULT '',
                    Tagy TEXT NOT NULL DEFAULT '',
                    Aktivni INTEGER NOT NULL DEFAULT 1,
                    DatumVytvoreni TEXT NOT NULL DEFAULT '',
                    DatumUpravy TEXT NULL
                );
                """);
        }
        catch (Exception ex) { FileLogger.Error("CreateRecurringPayments: " + ex.Message, ex); }
    }

    /// <summary>
    /// Table and column names are inlined into the SQL text because identifiers cannot be passed as
    /// parameters; all callers pass fixed literals.
    /// </summary>
    private static void EnsureColumn(AppDbContext db, string table, string column, string typeAndDefault)
    {
        try
        {
            // SQLite has no ADD COLUMN IF NOT EXISTS, so an existing column is detected from the
            // error it raises.
            db.Database.ExecuteSqlRaw($"ALTER TABLE {table} ADD COLUMN {column} {typeAndDefault}");
            // This log line appears only when the column was actually added.
            FileLogger.Info($"Schema: + {table}.{column}");
        }
        catch (SqliteException ex) when (
            ex.Message.Contains("duplicate column name", StringComparison.OrdinalIgnoreCase) ||
            ex.Message.Contains("already exists", StringComparison.OrdinalIgnoreCase))
        {
            // sloupec už existuje — normální
        }
        catch (Exception ex)
        {
            // Any other failure, such as a missing table, is logged and the run moves on to the
            // next column.
            FileLogger.Error($"Schema: ALTER {table}.{column} failed: {ex.Message}", ex);
        }
    }
}
