/*
 * Maps a three-level account hierarchy and voucher header and row tables onto an Entity Framework
 * Core context with fixed table names. Each OldHesabKol owns OldHesabMoein rows, which in turn own
 * OldHesabTafsili rows, linked by integer foreign keys. OnModelCreating adds the uniqueness rules,
 * column sizes and delete behaviour that the attributes on the classes leave out. Account parents
 * cannot be deleted while they have children, and voucher rows are removed together with their
 * header.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Lantavia.Core.Enums;

namespace Lantavia.Core.OldModel
{
    #region -- Entities --

    /// <summary>
    /// Top level of the account tree. The unique index set in OnModelCreating makes Code unique
    /// across the whole HesabKol table, so saving a second row with an existing code fails in the
    /// database.
    /// </summary>
    public class OldHesabKol
    {
        [Key]
        public int Id { get; set; }

        [Required]
        [MaxLength(50)]
        public string Code { get; set; }

        [Required]
        public string Title { get; set; }

        [Required]
        public AccountGroupType Group { get; set; }

        /// <summary>
        /// The initializer sets true only on newly constructed objects; rows read from the database
        /// take the stored column value.
        /// </summary>
        public bool IsActive { get; set; } = true;

        public MahiyatHesab? Mahiyat { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null on a new object until children are assigned or
        /// loaded by the context.
        /// </summary>
        public ICollection<OldHesabMoein> OldMoeinList { get; set; }
    }

    /// <summary>
    /// Code is unique only together with HesabKolId, so the same code, for example "01", may appear
    /// under two different OldHesabKol parents but not twice under one.
    /// </summary>
    public class OldHesabMoein
    {
        [Key]
        public int Id { get; set; }

        [Required]
        [MaxLength(50)]
        public string Code { get; set; }

        [Required]
        public string Title { get; set; }

        public bool IsActive { get; set; } = true;

        /// <summary>
        /// The attribute names the navigation below. OnModelCreating configures the same link
        /// again, with HesabKolId as the key and restricted delete.
        /// </summary>
        [ForeignKey("OldHesabKol")]
        public int HesabKolId { get; set; }

        public OldHesabKol OldHesabKol { get; set; }

        public ICollection<OldHesabTafsili> OldTafsiliList { get; set; }
    }

    /// <summary>
    /// Lowest level. Like OldHesabMoein, its Code is unique only within one parent, here
    /// HesabMoeinId.
    /// </summary>
    public class OldHesabTafsili
    {
        [Key]
        public int Id { get; set; }

        [Required]
        [MaxLength(50)]
        public string Code { get; set; }

        [Required]
        public string Title { get; set; }

        public bool IsActive { get; set; } = true;

        [ForeignKey("OldHesabMoein")]
        public int HesabMoeinId { get; set; }

        public OldHesabMoein OldHesabMoein { get; set; }
    }

    #endregion -- Entities --

    #region -- DbContext --

    /// <summary>
    /// The DbSet property names differ from the table names set with ToTable, so raw SQL has to use
    /// the table names, such as HesabKol.
    /// </summary>
    public class OldAppDbContext : DbContext
    {
        public DbSet<OldHesabKol> HesabHayeKol { get; set; }

        public DbSet<OldHesabMoein> HesabHayeMoein { get; set; }

        public DbSet<OldHesabTafsili> HesabHayeTafsili { get; set; }

        public DbSet<OldSanadHeader> SanadHaye { get; set; }

        public DbSet<OldSanadRadif> RadifHayeSanad { get; set; }

        public OldAppDbContext(DbContextOptions<OldAppDbContext> options)
            : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            #region -- HesabKol --

            modelBuilder.Entity<OldHesabKol>()
                .ToTable("HesabKol")
                .HasIndex(x => x.Code)
                .IsUnique();

            #endregion

            #region -- HesabMoein --

            modelBuilder.Entity<OldHesabMoein>()
                .ToTable("HesabMoein")
                .HasIndex(x => new { x.Code, x.HesabKolId })
                .IsUnique();

            // Restrict makes deleting an OldHesabKol that still has OldHesabMoein children fail
            // instead of removing them, so the children have to be deleted or moved first.
            modelBuilder.Entity<OldHesabMoein>()
                .HasOne(x => x.OldHesabKol)
                .WithMany(x => x.OldMoeinList)
                .HasForeignKey(x => x.HesabKolId)
                .OnDelete(DeleteBehavior.Restrict);

            #endregion

            #region -- HesabTafsili --

            modelBuilder.Entity<OldHesabTafsili>()
                .ToTable("HesabTafsili")
                .HasIndex(x => new { x.Code, x.HesabMoeinId })
                .IsUnique();

            modelBuilder.Entity<OldHesabTafsili>()
                .HasOne(x => x.OldHesabMoein)
                .WithMany(x => x.OldTafsiliList)
                .HasForeignKey(x => x.HesabMoeinId)
                .OnDelete(DeleteBehavior.Restrict);

            #endregion

            #region -- SanadHeader --

            // The voucher number is unique across the entire SanadHeader table, with no other
            // column in the index.
            modelBuilder.Entity<OldSanadHeader>()
                .ToTable("SanadHeader")
                .HasIndex(h => h.ShomareSanad)
                .IsUnique();

            modelBuilder.Entity<OldSanadHeader>()
                .Property(h => h.ShomareSanad)
                .IsRequired()
                .HasMaxLength(50);

            modelBuilder.Entity<OldSanadHeader>()
                .Property(h => h.TarikhSanadUnix)
                .IsRequired();

            modelBuilder.Entity<OldSanadHeader>()
                .Property(h => h.VaziatSanad)
                .IsRequired();

            #endregion

            #region -- SanadRadif --

            // Cascade removes every SanadRadif row of a header when that header is deleted, unlike
            // the restricted account links above.
            modelBuilder.Entity<OldSanadRadif>()
                .ToTable("SanadRadif")
                .HasOne(r => r.ParentSanad)
                .WithMany(h => h.RadifHa)
                .HasForeignKey(r => r.SanadID)
                .OnDelete(DeleteBehavior.Cascade);

            // decimal(18,2) keeps two digits after the point and up to 16 before it; for example,
            // 1234.5 is stored as 1234.50.
            modelBuilder.Entity<OldSanadRadif>()
                .Property(r => r.MablaghBedehkar)
                .HasColumnType("decimal(18,2)")
                .IsRequired();

            modelBuilder.Entity<OldSanadRadif>()
                .Property(r => r.MablaghBestankar)
                .HasColumnType("decimal(18,2)")
                .IsRequired();

            // Code columns on a row are capped at 50 characters, the same as Code on the account
            // classes, and titles at 200.
            modelBuilder.Entity<OldSanadRadif>()
                .Property(r => r.CodeMoein)
                .HasMaxLength(50);

            modelBuilder.Entity<OldSanadRadif>()
                .Property(r => r.TitleMoein)
                .HasMaxLength(200);

            modelBuilder.Entity<OldSanadRadif>()
                .Property(r => r.CodeTafsili)
                .HasMaxLength(50);

            modelBuilder.Entity<OldSanadRadif>()
                .Property(r => r.TitleTafsili)
                .HasMaxLength(200);

            modelBuilder.Entity<OldSanadRadif>()
                .Property(r => r.SharhRadif)
                .HasMaxLength(500);

            #endregion
        }
    }
    #endregion -- DbContext --
}
