/*
 * Maps eight entity sets onto explicitly named tables with Entity Framework Core, each keyed by
 * its Id property. All mapping happens in OnModelCreating, which EF calls once when it builds the
 * model. Beyond the table names, it adds a cascading one-to-many link from password entries to
 * their credentials, a unique login index for users and a length cap on stored password hashes.
 */
using Microsoft.EntityFrameworkCore;
using SolleNix.Core.Entities;

namespace SolleNix.Data;

public class AppDbContext : DbContext
{
    public DbSet<WebAccess> WebAccesses { get; set; }
    public DbSet<PasswordEntry> PasswordEntries { get; set; }
    public DbSet<PasswordCredential> PasswordCredentials { get; set; }
    public DbSet<SecurityNote> SecurityNotes { get; set; }
    public DbSet<RecurringPayment> RecurringPayments { get; set; }
    public DbSet<AppSettings> AppSettings { get; set; }
    public DbSet<Uzivatel> Uzivatele { get; set; }
    public DbSet<LicenseInfo> Licenses { get; set; }

    /// <summary>
    /// The database provider and connection come entirely from the options passed in; the context
    /// configures neither itself.
    /// </summary>
    public AppDbContext(DbContextOptions<AppDbContext> options) : base(options) { }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base call runs first, so the explicit mappings below are layered on top of the
        // default model.
        base.OnModelCreating(modelBuilder);
        
        modelBuilder.Entity<WebAccess>(e => {
            e.ToTable("WebAccesses");
            e.HasKey(x => x.Id);
        });

        modelBuilder.Entity<PasswordEntry>(e => {
            e.ToTable("PasswordEntries");
            e.HasKey(x => x.Id);
            // Each credential points to its entry through PasswordEntryId, and deleting an entry
            // deletes its credentials with it.
            e.HasMany(x => x.Credentials)
             .WithOne(x => x.PasswordEntry)
             .HasForeignKey(x => x.PasswordEntryId)
             .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<PasswordCredential>(e => {
            e.ToTable("PasswordCredentials");
            e.HasKey(x => x.Id);
        });

        modelBuilder.Entity<SecurityNote>(e => {
            e.ToTable("SecurityNotes");
            e.HasKey(x => x.Id);
        });

        modelBuilder.Entity<RecurringPayment>(e => {
            e.ToTable("RecurringPayments");
            e.HasKey(x => x.Id);
        });

        modelBuilder.Entity<AppSettings>(e => {
            e.ToTable("AppSettings");
            e.HasKey(x => x.Id);
        });

        modelBuilder.Entity<Uzivatel>(e => {
            e.ToTable("Uzivatele");
            e.HasKey(x => x.Id);
            // A second user with an existing Login is rejected by the database when SaveChanges
            // runs.
            e.HasIndex(x => x.Login).IsUnique();
            // Any stored hash format must fit within 200 characters.
            e.Property(x => x.PasswordHash).HasMaxLength(200);
        });

        modelBuilder.Entity<LicenseInfo>(e => {
            e.ToTable("Licenses");
            e.HasKey(x => x.Id);
        });
    }
}
