/*
 * Entity Framework Core context that maps company, financial-year, chart-of-accounts, voucher
 * (Sanad) and licensing entities to database tables. The constructor takes provider and connection
 * settings from injected options, and OnModelCreating then fixes table names, required columns,
 * string lengths, decimal precision, indexes and foreign keys. Most unique indexes scope codes and
 * titles to a company, and often also to a financial year, so the same code can repeat across
 * companies or years. Almost every relationship uses Restrict, so a parent that still has
 * dependents cannot be deleted. Only three relationships cascade: voucher items with their Sanad,
 * tafsil rules with their Hesab, and activations with their license.
 */
using Microsoft.EntityFrameworkCore;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Data
{
    /// <summary>
    /// Holds one DbSet per mapped entity and does all schema configuration in code, through the
    /// fluent API in OnModelCreating.
    /// </summary>
    public class AppDbContext : DbContext
    {
        /// <summary>
        /// Each DbSet is the query and change-tracking entry point for one table; the table names
        /// themselves are set explicitly in OnModelCreating.
        /// </summary>
        public DbSet<Hesab> Hesabs { get; set; }
        public DbSet<Sanad> Sanads { get; set; }
        public DbSet<SanadItem> SanadItems { get; set; }
        public DbSet<AccountGroup> AccountGroups { get; set; }
        public DbSet<FinancialYear> FinancialYears { get; set; }
        public DbSet<MyCompany> MyCompanies { get; set; }
        public DbSet<HesabFloatingTafsil> HesabFloatingTafsils { get; set; }
        public DbSet<FloatingTafsil> FloatingTafsils { get; set; }
        public DbSet<LicenseInfo> LicenseInfos { get; set; }
        public DbSet<LicenseActivation> LicenseActivations { get; set; }

        /// <summary>
        /// Takes its options from outside, so the database provider, connection string and other
        /// settings are decided wherever the context is registered or constructed.
        /// </summary>
        public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// EF Core builds this model once per context type and caches it, so changes here take
        /// effect only when a new model is built, and they usually need a migration to reach the
        /// database.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<MyCompany>().ToTable("MyCompany");
            // Tins is unique across all companies, so inserting a second company with an existing
            // value fails with a database constraint error when changes are saved.
            modelBuilder.Entity<MyCompany>()
                .HasIndex(c => c.Tins)
                .IsUnique();

            modelBuilder.Entity<MyCompany>()
                .Property(c => c.Tins)
                .IsRequired();

            modelBuilder.Entity<MyCompany>()
                .Property(c => c.Name)
                .IsRequired()
                .HasMaxLength(200);

            modelBuilder.Entity<MyCompany>()
                .Property(c => c.Description)
                .HasMaxLength(500);

            modelBuilder.Entity<MyCompany>()
                .Property(c => c.IsActive)
                .IsRequired();

            modelBuilder.Entity<MyCompany>()
                .Property(c => c.Address)
                .HasMaxLength(500);

            // This index on Name is deliberately non-unique: it speeds lookups by name but still
            // allows two companies with the same name.
            modelBuilder.Entity<MyCompany>()
                .HasIndex(c => c.Name);

            // The unique pair (Title, CompanyId) means one company cannot have two years with the
            // same title, while two different companies may each use that title.
            modelBuilder.Entity<FinancialYear>().ToTable("FinancialYear")
                .HasIndex(fy => new { fy.Title, fy.CompanyId })
                .IsUnique();

            modelBuilder.Entity<FinancialYear>().Property(fy => fy.Title)
                .IsRequired()
                .HasMaxLength(50);

            // Start and end dates are stored as Unix-style numeric values rather than date
            // columns; the model requires both but does not check that the start comes before the
            // end.
            modelBuilder.Entity<FinancialYear>().Property(fy => fy.StartDateUnix)
                .IsRequired();

            modelBuilder.Entity<FinancialYear>().Property(fy => fy.EndDateUnix)
                .IsRequired();

            modelBuilder.Entity<FinancialYear>().Property(fy => fy.IsActive)
                .IsRequired();

            modelBuilder.Entity<FinancialYear>().Property(fy => fy.CompanyId)
                .IsRequired();

            // The company side has no navigation here, only the CompanyId key, and Restrict makes
            // deleting a company that still has financial years fail.
            modelBuilder.Entity<FinancialYear>()
                .HasOne<MyCompany>()
                .WithMany(c => c.FinancialYears)
                .HasForeignKey(fy => fy.CompanyId)
                .OnDelete(DeleteBehavior.Restrict);

            // An account code must be unique only within one company and one financial year, so
            // the same code can be recreated for the next year as a separate row.
            modelBuilder.Entity<Hesab>().ToTable("Hesab")
                .HasIndex(h => new { h.Code, h.CompanyId, h.FinancialYearId })
                .IsUnique();

            modelBuilder.Entity<Hesab>().Property(h => h.Code)
                .IsRequired()
                .HasMaxLength(50);

            modelBuilder.Entity<Hesab>().Property(h => h.Title)
                .IsRequired()
                .HasMaxLength(200);

            modelBuilder.Entity<Hesab>().Property(h => h.FullPath)
                .HasMaxLength(500);

            modelBuilder.Entity<Hesab>().Property(h => h.CompanyId)
                .IsRequired();

            modelBuilder.Entity<Hesab>().Property(h => h.FinancialYearId)
                .IsRequired();

            modelBuilder.Entity<Hesab>().Property(h => h.CreatedBy)
                .HasMaxLength(100);

            modelBuilder.Entity<Hesab>().Property(h => h.ModifiedBy)
                .HasMaxLength(100);

            // Accounts form a tree through ParentId; Restrict blocks deleting an account that
            // still has children, so children must be removed or re-parented first.
            modelBuilder.Entity<Hesab>()
                .HasOne(h => h.ParentAccount)
                .WithMany(h => h.Children)
                .HasForeignKey(h => h.ParentId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<Hesab>()
                .HasOne(h => h.AccountGroup)
                .WithMany(g => g.Hesabs)
                .HasForeignKey(h => h.AccountGroupId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<Hesab>()
                .HasOne<MyCompany>()
                .WithMany(c => c.Hesabs)
                .HasForeignKey(h => h.CompanyId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<Hesab>()
                .HasOne<FinancialYear>()
                .WithMany(fy => fy.Hesabs)
                .HasForeignKey(h => h.FinancialYearId)
                .OnDelete(DeleteBehavior.Restrict);

            // Vouchers carry two numbers, and each one is separately unique per company and
            // financial year.
            modelBuilder.Entity<Sanad>().ToTable("Sanad")
                .HasIndex(s => new { s.ShomareSanad, s.CompanyId, s.FinancialYearId })
                .IsUnique();

            modelBuilder.Entity<Sanad>()
                .HasIndex(s => new { s.ShomareSanadFinal, s.CompanyId, s.FinancialYearId })
                .IsUnique();

            modelBuilder.Entity<Sanad>().Property(s => s.ShomareSanad)
                .IsRequired()
                .HasMaxLength(50);

            modelBuilder.Entity<Sanad>().Property(s => s.TarikhSanadUnix)
                .IsRequired();

            // Ten characters fit a year-month-day text with a four-digit year, two-digit month and
            // day, and two separators.
            modelBuilder.Entity<Sanad>().Property(s => s.TarikhSanadShamsi)
                .IsRequired()
                .HasMaxLength(10);

            modelBuilder.Entity<Sanad>().Property(s => s.SharhSanad)
                .HasMaxLength(500);

            modelBuilder.Entity<Sanad>().Property(s => s.CompanyId)
                .IsRequired();

            modelBuilder.Entity<Sanad>().Property(s => s.CreatedBy)
                .HasMaxLength(100);

            modelBuilder.Entity<Sanad>().Property(s => s.ModifiedBy)
                .HasMaxLength(100);

            // Restrict here means a financial year cannot be deleted while any voucher still
            // points at it.
            modelBuilder.Entity<Sanad>()
                .HasOne(s => s.FinancialYear)
                .WithMany(fy => fy.Sanads)
                .HasForeignKey(s => s.FinancialYearId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<Sanad>()
                .HasOne<MyCompany>()
                .WithMany(c => c.Sanads)
                .HasForeignKey(s => s.CompanyId)
                .OnDelete(DeleteBehavior.Restrict);

            // A non-unique composite index whose leading columns match the company-and-year
            // scoping used elsewhere, so it can serve filters on company, year and Mah together.
            modelBuilder.Entity<Sanad>()
                .HasIndex(s => new { s.CompanyId, s.FinancialYearId, s.Mah });

            modelBuilder.Entity<SanadItem>().ToTable("SanadItem");

            // Voucher lines belong to their voucher: deleting a Sanad removes all of its
            // SanadItems in the same operation.
            modelBuilder.Entity<SanadItem>()
                .HasOne(i => i.Sanad)
                .WithMany(s => s.SanadItems)
                .HasForeignKey(i => i.SanadId)
                .OnDelete(DeleteBehavior.Cascade);

            // An account that is referenced by any voucher line cannot be deleted, because that
            // would orphan posted amounts.
            modelBuilder.Entity<SanadItem>()
                .HasOne(i => i.Hesab)
                .WithMany(h => h.SanadItems)
                .HasForeignKey(i => i.HesabId)
                .OnDelete(DeleteBehavior.Restrict);

            // decimal(18,2) stores amounts with two fractional digits and at most sixteen digits
            // before the point.
            modelBuilder.Entity<SanadItem>()
                .Property(i => i.MablaghBedehkar)
                .HasColumnType("decimal(18,2)")
                .IsRequired();

            modelBuilder.Entity<SanadItem>()
                .Property(i => i.MablaghBestankar)
                .HasColumnType("decimal(18,2)")
                .IsRequired();

            modelBuilder.Entity<SanadItem>().Property(i => i.SharhRadif)
                .HasMaxLength(500);

            // The snapshot lengths, 50 for the code and 200 for the title, match the Hesab Code
            // and Title limits, so a copied value always fits.
            modelBuilder.Entity<SanadItem>().Property(i => i.HesabCodeSnapshot)
                .HasMaxLength(50);

            modelBuilder.Entity<SanadItem>().Property(i => i.HesabTitleSnapshot)
                .HasMaxLength(200);

            modelBuilder.Entity<SanadItem>().Property(i => i.ReferenceCode)
                .HasMaxLength(50);

            modelBuilder.Entity<SanadItem>().Property(i => i.ProjectCode)
                .HasMaxLength(50);

            modelBuilder.Entity<SanadItem>().Property(i => i.CreatedBy)
                .HasMaxLength(100);

            modelBuilder.Entity<SanadItem>().Property(i => i.ModifiedBy)
                .HasMaxLength(100);

            // A separate index on each foreign key column keeps joins and existence checks against
            // Hesab and the three tafsil slots from scanning the whole item table.
            modelBuilder.Entity<SanadItem>()
                .HasIndex(i => i.HesabId);

            modelBuilder.Entity<SanadItem>()
                .HasIndex(i => i.FloatingTafsil1Id);

            modelBuilder.Entity<SanadItem>()
                .HasIndex(i => i.FloatingTafsil2Id);

            modelBuilder.Entity<SanadItem>()
                .HasIndex(i => i.FloatingTafsil3Id);

            // Id already identifies a row, so this unique pair cannot reject anything new; its use
            // is an index ordered by SanadId and then Id, which serves reading one voucher's
            // lines.
            modelBuilder.Entity<SanadItem>()
                .HasIndex(i => new { i.SanadId, i.Id })
                .IsUnique();

            // With HesabId leading, this index serves per-account queries, such as all lines
            // posted to one account, and then narrows them by voucher.
            modelBuilder.Entity<SanadItem>()
                .HasIndex(i => new { i.HesabId, i.SanadId });

            modelBuilder.Entity<SanadItem>()
                .HasIndex(i => new { i.FloatingTafsil1Id, i.HesabId });

            modelBuilder.Entity<SanadItem>()
                .HasIndex(i => new { i.FloatingTafsil2Id, i.HesabId });

            modelBuilder.Entity<SanadItem>()
                .HasIndex(i => new { i.FloatingTafsil3Id, i.HesabId });

            // Each voucher line can point at up to three floating tafsils through three
            // independent nullable-style slots, each with its own inverse collection on
            // FloatingTafsil and each protected by Restrict.
            modelBuilder.Entity<SanadItem>()
                .HasOne(i => i.Tafsil1)
                .WithMany(t => t.SanadItemsAsTafsil1)
                .HasForeignKey(i => i.FloatingTafsil1Id)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<SanadItem>()
                .HasOne(i => i.Tafsil2)
                .WithMany(t => t.SanadItemsAsTafsil2)
                .HasForeignKey(i => i.FloatingTafsil2Id)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<SanadItem>()
                .HasOne(i => i.Tafsil3)
                .WithMany(t => t.SanadItemsAsTafsil3)
                .HasForeignKey(i => i.FloatingTafsil3Id)
                .OnDelete(DeleteBehavior.Restrict);

            // Title snapshots use 200 characters, matching the FloatingTafsil Title limit.
            modelBuilder.Entity<SanadItem>().Property(i => i.Tafsil1TitleSnapshot)
                .HasMaxLength(200);

            modelBuilder.Entity<SanadItem>().Property(i => i.Tafsil2TitleSnapshot)
                .HasMaxLength(200);

            modelBuilder.Entity<SanadItem>().Property(i => i.Tafsil3TitleSnapshot)
                .HasMaxLength(200);

            // A group name repeats only across different companies or financial years; within one
            // company and year it must be unique.
            modelBuilder.Entity<AccountGroup>().ToTable("AccountGroup")
                .HasIndex(g => new { g.Name, g.CompanyId, g.FinancialYearId })
                .IsUnique();

            modelBuilder.Entity<AccountGroup>().Property(g => g.Name)
                .IsRequired()
                .HasMaxLength(200);

            modelBuilder.Entity<AccountGroup>().Property(g => g.Order)
                .IsRequired();

            // SystemType and FinancialStatementType are optional, while DefaultMahiyat and Order
            // must always be set.
            modelBuilder.Entity<AccountGroup>().Property(g => g.SystemType)
                .IsRequired(false);

            modelBuilder.Entity<AccountGroup>().Property(g => g.DefaultMahiyat)
                .IsRequired();

            modelBuilder.Entity<AccountGroup>().Property(g => g.FinancialStatementType)
                .IsRequired(false);

            // This describes, from the group side, the same AccountGroupId relationship already
            // configured from Hesab, using the same key and the same Restrict behavior.
            modelBuilder.Entity<AccountGroup>()
                .HasMany(g => g.Hesabs)
                .WithOne(h => h.AccountGroup)
                .HasForeignKey(h => h.AccountGroupId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<AccountGroup>()
                .HasOne<MyCompany>()
                .WithMany(c => c.AccountGroups)
                .HasForeignKey(g => g.CompanyId)
                .OnDelete(DeleteBehavior.Restrict);

            // IsRequired(false) makes FinancialYearId optional, so a group may exist without being
            // tied to any financial year.
            modelBuilder.Entity<AccountGroup>()
                .HasOne<FinancialYear>()
                .WithMany(fy => fy.AccountGroups)
                .HasForeignKey(g => g.FinancialYearId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // Unlike accounts, floating tafsil codes are unique per company only, so one code is
            // shared by all of that company's financial years.
            modelBuilder.Entity<FloatingTafsil>().ToTable("FloatingTafsil")
                .HasIndex(f => new { f.Code, f.CompanyId })
                .IsUnique();

            modelBuilder.Entity<FloatingTafsil>().Property(f => f.Code)
                .HasMaxLength(50);

            modelBuilder.Entity<FloatingTafsil>().Property(f => f.Title)
                .IsRequired()
                .HasMaxLength(200);

            modelBuilder.Entity<FloatingTafsil>().Property(f => f.CompanyId)
                .IsRequired();

            modelBuilder.Entity<FloatingTafsil>().Property(f => f.CreatedBy)
                .HasMaxLength(100);

            modelBuilder.Entity<FloatingTafsil>().Property(f => f.ModifiedBy)
                .HasMaxLength(100);

            modelBuilder.Entity<FloatingTafsil>().Property(f => f.Type)
                .IsRequired();

            modelBuilder.Entity<FloatingTafsil>().Property(f => f.IsActive)
                .IsRequired();

            // ExtraInfo gets the largest limit in the model, 1000 characters, and it is optional.
            modelBuilder.Entity<FloatingTafsil>().Property(f => f.ExtraInfo)
                .HasMaxLength(1000);

            modelBuilder.Entity<FloatingTafsil>()
                .HasOne<MyCompany>()
                .WithMany(c => c.FloatingTafsils)
                .HasForeignKey(f => f.CompanyId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<SanadItem>()
                .HasOne(i => i.Tafsil1)
                .WithMany(f => f.SanadItemsAsTafsil1)
                .HasForeignKey(i => i.FloatingTafsil1Id)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<SanadItem>()
                .HasOne(i => i.Tafsil2)
                .WithMany(f => f.SanadItemsAsTafsil2)
                .HasForeignKey(i => i.FloatingTafsil2Id)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<SanadItem>()
                .HasOne(i => i.Tafsil3)
                .WithMany(f => f.SanadItemsAsTafsil3)
                .HasForeignKey(i => i.FloatingTafsil3Id)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<HesabFloatingTafsil>().ToTable("HesabFloatingTafsil");

            // Tafsil rules are owned by their account: deleting a Hesab deletes its
            // HesabFloatingTafsil rows too.
            modelBuilder.Entity<HesabFloatingTafsil>()
                .HasOne(hft => hft.Hesab)
                .WithMany(h => h.FloatingTafsilRules)
                .HasForeignKey(hft => hft.HesabId)
                .OnDelete(DeleteBehavior.Cascade);

            // Each account may have at most one rule per tafsil type and at most one rule per
            // Position; for example, account 5 cannot have two rules at Position 1, or two rules
            // for the same type.
            modelBuilder.Entity<HesabFloatingTafsil>()
                .HasIndex(hft => new { hft.HesabId, hft.FloatingTafsilType })
                .IsUnique();

            modelBuilder.Entity<HesabFloatingTafsil>()
                .HasIndex(hft => new { hft.HesabId, hft.Position })
                .IsUnique();

            modelBuilder.Entity<HesabFloatingTafsil>().Property(hft => hft.Position)
                .IsRequired();

            modelBuilder.Entity<HesabFloatingTafsil>().Property(hft => hft.IsRequired)
                .IsRequired();

            // License configuration is independent of companies and financial years: no foreign
            // key links it to them.
            modelBuilder.Entity<LicenseInfo>().ToTable("LicenseInfo");
            modelBuilder.Entity<LicenseInfo>().Property(l => l.LicenseKey).IsRequired().HasMaxLength(200);
            modelBuilder.Entity<LicenseInfo>().Property(l => l.Plan).IsRequired();
            modelBuilder.Entity<LicenseInfo>().Property(l => l.BaseAllowedCompanies).IsRequired();
            modelBuilder.Entity<LicenseInfo>().Property(l => l.AllowedInstallations).IsRequired();
            modelBuilder.Entity<LicenseInfo>().Property(l => l.IsFullVersion).IsRequired();

            // Activations are owned by their license and are deleted together with it.
            modelBuilder.Entity<LicenseInfo>()
                .HasMany(l => l.Activations)
                .WithOne(a => a.LicenseInfo)
                .HasForeignKey(a => a.LicenseInfoId)
                .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<LicenseActivation>().ToTable("LicenseActivation");
            // Each activation must record a machine fingerprint of up to 200 characters along with
            // its activation time and active flag.
            modelBuilder.Entity<LicenseActivation>().Property(a => a.MachineFingerprint).IsRequired().HasMaxLength(200);
            modelBuilder.Entity<LicenseActivation>().Property(a => a.ActivatedAt).IsRequired();
            modelBuilder.Entity<LicenseActivation>().Property(a => a.IsActive).IsRequired();

            // The base call comes last, after every entity has been configured.
            base.OnModelCreating(modelBuilder);
        }
    }
}
