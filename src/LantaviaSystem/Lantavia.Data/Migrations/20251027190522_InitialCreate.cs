using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Lantavia.Data;

#pragma warning disable 219, 612, 618
namespace Lantavia.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "HesabFloatingTafsil");

            migrationBuilder.DropTable(
                name: "LicenseActivation");

            migrationBuilder.DropTable(
                name: "SanadItem");

            migrationBuilder.DropTable(
                name: "LicenseInfo");

            migrationBuilder.DropTable(
                name: "FloatingTafsil");

            migrationBuilder.DropTable(
                name: "Hesab");

            migrationBuilder.DropTable(
                name: "Sanad");

            migrationBuilder.DropTable(
                name: "AccountGroup");

            migrationBuilder.DropTable(
                name: "FinancialYear");

            migrationBuilder.DropTable(
                name: "MyCompany");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.3.0-rtm-25064.12");

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.AccountGroup", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("CompanyId");

                    b.Property<int>("DefaultMahiyat");

                    b.Property<int?>("FinancialStatementType");

                    b.Property<int?>("FinancialYearId");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<int>("Order");

                    b.Property<int?>("SystemType");

                    b.HasKey("Id");

                    b.HasIndex("CompanyId");

                    b.HasIndex("FinancialYearId");

                    b.HasIndex("Name", "CompanyId", "FinancialYearId")
                        .IsUnique();

                    b.ToTable("AccountGroup");
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.FinancialYear", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("CompanyId");

                    b.Property<long>("EndDateUnix");

                    b.Property<bool>("IsActive");

                    b.Property<bool>("IsClosed");

                    b.Property<bool>("IsDefault");

                    b.Property<long>("StartDateUnix");

                    b.Property<string>("Title")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("Id");

                    b.HasIndex("CompanyId");

                    b.HasIndex("Title", "CompanyId")
                        .IsUnique();

                    b.ToTable("FinancialYear");
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.FloatingTafsil", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Code")
                        .HasMaxLength(50);

                    b.Property<int>("CompanyId");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(100);

                    b.Property<DateTime>("CreatedDate");

                    b.Property<string>("ExtraInfo")
                        .HasMaxLength(1000);

                    b.Property<bool>("IsActive");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(100);

                    b.Property<DateTime?>("ModifiedDate");

                    b.Property<string>("Title")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<int>("Type");

                    b.HasKey("Id");

                    b.HasIndex("CompanyId");

                    b.HasIndex("Code", "CompanyId")
                        .IsUnique();

                    b.ToTable("FloatingTafsil");
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.Hesab", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("AccountGroupId");

                    b.Property<bool>("CanPost");

                    b.Property<string>("Code")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<int>("CompanyId");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(100);

                    b.Property<DateTime>("CreatedDate");

                    b.Property<int>("FinancialYearId");

                    b.Property<string>("FullPath")
                        .HasMaxLength(500);

                    b.Property<bool>("IsActive");

                    b.Property<int>("Level");

                    b.Property<int>("LevelDepth");

                    b.Property<int?>("Mahiyat");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(100);

                    b.Property<DateTime?>("ModifiedDate");

                    b.Property<int?>("ParentId");

                    b.Property<int>("TafsilFloatingRequirement");

                    b.Property<string>("Title")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.HasKey("Id");

                    b.HasIndex("AccountGroupId");

                    b.HasIndex("CompanyId");

                    b.HasIndex("FinancialYearId");

                    b.HasIndex("ParentId");

                    b.HasIndex("Code", "CompanyId", "FinancialYearId")
                        .IsUnique();

                    b.ToTable("Hesab");
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.HesabFloatingTafsil", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("FloatingTafsilType");

                    b.Property<int>("HesabId");

                    b.Property<bool>("IsRequired");

                    b.Property<int>("Position");

                    b.HasKey("Id");

                    b.HasIndex("HesabId", "FloatingTafsilType")
                        .IsUnique();

                    b.HasIndex("HesabId", "Position")
                        .IsUnique();

                    b.ToTable("HesabFloatingTafsil");
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.LicenseActivation", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("ActivatedAt");

                    b.Property<bool>("IsActive");

                    b.Property<int>("LicenseInfoId");

                    b.Property<string>("MachineFingerprint")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.HasKey("Id");

                    b.HasIndex("LicenseInfoId");

                    b.ToTable("LicenseActivation");
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.LicenseInfo", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("AllowedInstallations");

                    b.Property<int>("BaseAllowedCompanies");

                    b.Property<DateTime?>("ExpirationDate");

                    b.Property<int>("ExtraCompanySlots");

                    b.Property<bool>("IsFullVersion");

                    b.Property<string>("LicenseKey")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<int?>("MaxDocsPerCompany");

                    b.Property<int>("Plan");

                    b.Property<string>("RegisteredTo");

                    b.Property<string>("Signature");

                    b.HasKey("Id");

                    b.ToTable("LicenseInfo");
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.MyCompany", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Address")
                        .HasMaxLength(500);

                    b.Property<string>("Description")
                        .HasMaxLength(500);

                    b.Property<bool>("IsActive");

                    b.Property<bool>("IsDefault");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("Tins")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("Name");

                    b.HasIndex("Tins")
                        .IsUnique();

                    b.ToTable("MyCompany");
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.Sanad", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("CompanyId");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(100);

                    b.Property<DateTime>("CreatedDate");

                    b.Property<int>("FinancialYearId");

                    b.Property<bool>("IsAdjustingEntry");

                    b.Property<bool>("IsReversed");

                    b.Property<int?>("Mah");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(100);

                    b.Property<DateTime?>("ModifiedDate");

                    b.Property<int>("NoeSanad");

                    b.Property<string>("ReferenceNumber")
                        .HasMaxLength(100);

                    b.Property<string>("SharhSanad")
                        .HasMaxLength(500);

                    b.Property<string>("ShomareSanad")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<int?>("ShomareSanadFinal");

                    b.Property<int>("SourceSystem");

                    b.Property<string>("TarikhSanadShamsi")
                        .IsRequired()
                        .HasMaxLength(10);

                    b.Property<long>("TarikhSanadUnix");

                    b.Property<int>("VaziatSanad");

                    b.HasKey("Id");

                    b.HasIndex("FinancialYearId");

                    b.HasIndex("CompanyId", "FinancialYearId", "Mah");

                    b.HasIndex("ShomareSanad", "CompanyId", "FinancialYearId")
                        .IsUnique();

                    b.HasIndex("ShomareSanadFinal", "CompanyId", "FinancialYearId")
                        .IsUnique();

                    b.ToTable("Sanad");
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.SanadItem", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(100);

                    b.Property<DateTime>("CreatedDate");

                    b.Property<int?>("FloatingTafsil1Id");

                    b.Property<int?>("FloatingTafsil2Id");

                    b.Property<int?>("FloatingTafsil3Id");

                    b.Property<string>("HesabCodeSnapshot")
                        .HasMaxLength(50);

                    b.Property<int>("HesabId");

                    b.Property<string>("HesabTitleSnapshot")
                        .HasMaxLength(200);

                    b.Property<decimal>("MablaghBedehkar")
                        .HasColumnType("decimal(18,2)");

                    b.Property<decimal>("MablaghBestankar")
                        .HasColumnType("decimal(18,2)");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(100);

                    b.Property<DateTime?>("ModifiedDate");

                    b.Property<string>("ProjectCode")
                        .HasMaxLength(50);

                    b.Property<string>("ReferenceCode")
                        .HasMaxLength(50);

                    b.Property<int>("SanadId");

                    b.Property<string>("SharhRadif")
                        .HasMaxLength(500);

                    b.Property<string>("Tafsil1TitleSnapshot")
                        .HasMaxLength(200);

                    b.Property<string>("Tafsil2TitleSnapshot")
                        .HasMaxLength(200);

                    b.Property<string>("Tafsil3TitleSnapshot")
                        .HasMaxLength(200);

                    b.HasKey("Id");

                    b.HasIndex("FloatingTafsil1Id");

                    b.HasIndex("FloatingTafsil2Id");

                    b.HasIndex("FloatingTafsil3Id");

                    b.HasIndex("HesabId");

                    b.HasIndex("FloatingTafsil1Id", "HesabId");

                    b.HasIndex("FloatingTafsil2Id", "HesabId");

                    b.HasIndex("FloatingTafsil3Id", "HesabId");

                    b.HasIndex("HesabId", "SanadId");

                    b.HasIndex("SanadId", "Id")
                        .IsUnique();

                    b.ToTable("SanadItem");
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.AccountGroup", b =>
                {
                    b.HasOne("Lantavia.Core.Models.DataBase.MyCompany")
                        .WithMany("AccountGroups")
                        .HasForeignKey("CompanyId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lantavia.Core.Models.DataBase.FinancialYear")
                        .WithMany("AccountGroups")
                        .HasForeignKey("FinancialYearId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.FinancialYear", b =>
                {
                    b.HasOne("Lantavia.Core.Models.DataBase.MyCompany")
                        .WithMany("FinancialYears")
                        .HasForeignKey("CompanyId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.FloatingTafsil", b =>
                {
                    b.HasOne("Lantavia.Core.Models.DataBase.MyCompany")
                        .WithMany("FloatingTafsils")
                        .HasForeignKey("CompanyId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.Hesab", b =>
                {
                    b.HasOne("Lantavia.Core.Models.DataBase.AccountGroup", "AccountGroup")
                        .WithMany("Hesabs")
                        .HasForeignKey("AccountGroupId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lantavia.Core.Models.DataBase.MyCompany")
                        .WithMany("Hesabs")
                        .HasForeignKey("CompanyId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lantavia.Core.Models.DataBase.FinancialYear")
                        .WithMany("Hesabs")
                        .HasForeignKey("FinancialYearId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lantavia.Core.Models.DataBase.Hesab", "ParentAccount")
                        .WithMany("Children")
                        .HasForeignKey("ParentId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.HesabFloatingTafsil", b =>
                {
                    b.HasOne("Lantavia.Core.Models.DataBase.Hesab", "Hesab")
                        .WithMany("FloatingTafsilRules")
                        .HasForeignKey("HesabId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.LicenseActivation", b =>
                {
                    b.HasOne("Lantavia.Core.Models.DataBase.LicenseInfo", "LicenseInfo")
                        .WithMany("Activations")
                        .HasForeignKey("LicenseInfoId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.Sanad", b =>
                {
                    b.HasOne("Lantavia.Core.Models.DataBase.MyCompany")
                        .WithMany("Sanads")
                        .HasForeignKey("CompanyId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lantavia.Core.Models.DataBase.FinancialYear", "FinancialYear")
                        .WithMany("Sanads")
                        .HasForeignKey("FinancialYearId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.SanadItem", b =>
                {
                    b.HasOne("Lantavia.Core.Models.DataBase.FloatingTafsil", "Tafsil1")
                        .WithMany("SanadItemsAsTafsil1")
                        .HasForeignKey("FloatingTafsil1Id")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lantavia.Core.Models.DataBase.FloatingTafsil", "Tafsil2")
                        .WithMany("SanadItemsAsTafsil2")
                        .HasForeignKey("FloatingTafsil2Id")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lantavia.Core.Models.DataBase.FloatingTafsil", "Tafsil3")
                        .WithMany("SanadItemsAsTafsil3")
                        .HasForeignKey("FloatingTafsil3Id")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lantavia.Core.Models.DataBase.Hesab", "Hesab")
                        .WithMany("SanadItems")
                        .HasForeignKey("HesabId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lantavia.Core.Models.DataBase.Sanad", "Sanad")
                        .WithMany("SanadItems")
                        .HasForeignKey("SanadId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
