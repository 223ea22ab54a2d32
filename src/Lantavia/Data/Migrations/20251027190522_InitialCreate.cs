/*
 * Creates the first schema of the application's SQLite database through Entity Framework Core: Up
 * builds ten tables with their keys, foreign keys and indexes, Down drops them again, and
 * BuildTargetModel describes the same model by entity type name. Up creates each principal table
 * before any table whose foreign keys point at it, and Down drops dependents before their
 * principals, so both orders must be kept when a table is added or moved. The tables form two
 * groups. One is licensing: LicenseInfo with its LicenseActivation rows. The other is a
 * company-scoped ledger in which MyCompany owns FinancialYear, FloatingTafsil, Hesab and Sanad
 * rows, and optionally AccountGroup rows. Each SanadItem joins one Sanad to one Hesab and up to
 * three FloatingTafsil rows.
 */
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
    [DbContext(typeof(AppDbContext))]
    [Migration("20251027190522_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // LicenseInfo has no foreign keys of its own, so it can be created first; only
            // LicenseActivation points at it. The Sqlite:Autoincrement annotation makes Id an
            // INTEGER PRIMARY KEY AUTOINCREMENT, so SQLite does not reuse the id of a deleted row.
            // SQLite has no native date or boolean type, so DateTime columns such as
            // ExpirationDate are stored as TEXT and bool columns as INTEGER 0 or 1. The schema
            // gives no default for a null ExpirationDate or MaxDocsPerCompany.
            migrationBuilder.CreateTable(
                name: "LicenseInfo",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AllowedInstallations = table.Column<int>(type: "INTEGER", nullable: false),
                    BaseAllowedCompanies = table.Column<int>(type: "INTEGER", nullable: false),
                    ExpirationDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ExtraCompanySlots = table.Column<int>(type: "INTEGER", nullable: false),
                    IsFullVersion = table.Column<bool>(type: "INTEGER", nullable: false),
                    LicenseKey = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    MaxDocsPerCompany = table.Column<int>(type: "INTEGER", nullable: true),
                    Plan = table.Column<int>(type: "INTEGER", nullable: false),
                    RegisteredTo = table.Column<string>(type: "TEXT", nullable: true),
                    Signature = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LicenseInfo", x => x.Id);
                });

            // MyCompany is the principal for the ledger: FinancialYear, FloatingTafsil,
            // AccountGroup, Sanad and Hesab all hold a CompanyId pointing here, so it must exist
            // before they are created. The maxLength values on this and the other tables are
            // recorded in the model, but SQLite does not reject longer TEXT, so those limits hold
            // only where the application checks them. Nothing in the schema limits how many rows
            // have IsDefault or IsActive set.
            migrationBuilder.CreateTable(
                name: "MyCompany",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Address = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    Description = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Tins = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MyCompany", x => x.Id);
                });

            // Created after LicenseInfo because LicenseInfoId refers to it. MachineFingerprint is
            // required and capped at 200 characters in the model. No index makes it unique, so the
            // schema alone allows the same fingerprint to appear in several rows, including under
            // one license.
            migrationBuilder.CreateTable(
                name: "LicenseActivation",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    LicenseInfoId = table.Column<int>(type: "INTEGER", nullable: false),
                    ActivatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    MachineFingerprint = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LicenseActivation", x => x.Id);
                    // Cascade: deleting a LicenseInfo row also deletes every LicenseActivation
                    // that names it, as long as foreign-key enforcement is on for the SQLite
                    // connection. For example, removing LicenseInfo 3 with two activations leaves
                    // no rows with LicenseInfoId 3.
                    table.ForeignKey(
                        name: "FK_LicenseActivation_LicenseInfo_LicenseInfoId",
                        column: x => x.LicenseInfoId,
                        principalTable: "LicenseInfo",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The start and end of a year are stored as long INTEGER Unix values rather than
            // DateTime text, so SQL comparisons on them work on plain integers. The schema fixes
            // neither the unit nor the order: no constraint keeps StartDateUnix below EndDateUnix.
            migrationBuilder.CreateTable(
                name: "FinancialYear",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    EndDateUnix = table.Column<long>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsClosed = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    StartDateUnix = table.Column<long>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FinancialYear", x => x.Id);
                    // Restrict: a MyCompany row that still has any FinancialYear cannot be
                    // deleted. Those years, and the rows restricted on them, must be removed
                    // first.
                    table.ForeignKey(
                        name: "FK_FinancialYear_MyCompany_CompanyId",
                        column: x => x.CompanyId,
                        principalTable: "MyCompany",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // FloatingTafsil rows belong to exactly one company through a required CompanyId. Code
            // is optional while Title is required. Type is a plain int, and the schema does not
            // restrict its values.
            migrationBuilder.CreateTable(
                name: "FloatingTafsil",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Code = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ExtraInfo = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    ModifiedBy = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    ModifiedDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Type = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FloatingTafsil", x => x.Id);
                    // Restrict: a company with any FloatingTafsil rows cannot be deleted until
                    // those rows are gone.
                    table.ForeignKey(
                        name: "FK_FloatingTafsil_MyCompany_CompanyId",
                        column: x => x.CompanyId,
                        principalTable: "MyCompany",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Unlike the other ledger tables, AccountGroup has nullable CompanyId and
            // FinancialYearId, so a group may exist with no company, no year, or neither. It is
            // created after MyCompany and FinancialYear, which it references, and before Hesab,
            // which references it.
            migrationBuilder.CreateTable(
                name: "AccountGroup",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: true),
                    DefaultMahiyat = table.Column<int>(type: "INTEGER", nullable: false),
                    FinancialStatementType = table.Column<int>(type: "INTEGER", nullable: true),
                    FinancialYearId = table.Column<int>(type: "INTEGER", nullable: true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Order = table.Column<int>(type: "INTEGER", nullable: false),
                    SystemType = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccountGroup", x => x.Id);
                    // Restrict on both keys: a FinancialYear or MyCompany cannot be deleted while
                    // any AccountGroup references it. A group whose key is null references nothing
                    // and blocks nothing.
                    table.ForeignKey(
                        name: "FK_AccountGroup_FinancialYear_FinancialYearId",
                        column: x => x.FinancialYearId,
                        principalTable: "FinancialYear",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AccountGroup_MyCompany_CompanyId",
                        column: x => x.CompanyId,
                        principalTable: "MyCompany",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Sanad rows require both CompanyId and FinancialYearId. The date is held twice, as
            // TarikhSanadShamsi text of at most 10 characters and as the long TarikhSanadUnix, and
            // nothing in the schema keeps the two in agreement. ShomareSanad is a required string
            // while ShomareSanadFinal is a nullable int, and each gets its own unique index per
            // company and year further down.
            migrationBuilder.CreateTable(
                name: "Sanad",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    FinancialYearId = table.Column<int>(type: "INTEGER", nullable: false),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsAdjustingEntry = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsReversed = table.Column<bool>(type: "INTEGER", nullable: false),
                    Mah = table.Column<int>(type: "INTEGER", nullable: true),
                    ModifiedBy = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    ModifiedDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    NoeSanad = table.Column<int>(type: "INTEGER", nullable: false),
                    ReferenceNumber = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    SharhSanad = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    ShomareSanad = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    ShomareSanadFinal = table.Column<int>(type: "INTEGER", nullable: true),
                    SourceSystem = table.Column<int>(type: "INTEGER", nullable: false),
                    TarikhSanadShamsi = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    TarikhSanadUnix = table.Column<long>(type: "INTEGER", nullable: false),
                    VaziatSanad = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Sanad", x => x.Id);
                    // Restrict: a financial year cannot be deleted while any Sanad uses it.
                    // Deleting those Sanad rows first cascades to their SanadItem rows.
                    table.ForeignKey(
                        name: "FK_Sanad_FinancialYear_FinancialYearId",
                        column: x => x.FinancialYearId,
                        principalTable: "FinancialYear",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Each key is checked only against its own table, so nothing makes a Sanad's
                    // CompanyId equal the CompanyId of its FinancialYear. Sanad gets no
                    // single-column CompanyId index; the composite index starting with CompanyId
                    // serves this key.
                    table.ForeignKey(
                        name: "FK_Sanad_MyCompany_CompanyId",
                        column: x => x.CompanyId,
                        principalTable: "MyCompany",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Hesab rows form a tree through the nullable ParentId, which refers back into Hesab;
            // a row with a null ParentId is a root. Level, LevelDepth and FullPath are ordinary
            // stored columns, so the database neither computes them nor updates them when ParentId
            // changes. Hesab is created after AccountGroup, FinancialYear and MyCompany, which it
            // references.
            migrationBuilder.CreateTable(
                name: "Hesab",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AccountGroupId = table.Column<int>(type: "INTEGER", nullable: true),
                    ParentId = table.Column<int>(type: "INTEGER", nullable: true),
                    CanPost = table.Column<bool>(type: "INTEGER", nullable: false),
                    Code = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FinancialYearId = table.Column<int>(type: "INTEGER", nullable: false),
                    FullPath = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    Level = table.Column<int>(type: "INTEGER", nullable: false),
                    LevelDepth = table.Column<int>(type: "INTEGER", nullable: false),
                    Mahiyat = table.Column<int>(type: "INTEGER", nullable: true),
                    ModifiedBy = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    ModifiedDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    TafsilFloatingRequirement = table.Column<int>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Hesab", x => x.Id);
                    // Restrict: an AccountGroup cannot be deleted while it still classifies any
                    // Hesab. A null AccountGroupId leaves the Hesab ungrouped.
                    table.ForeignKey(
                        name: "FK_Hesab_AccountGroup_AccountGroupId",
                        column: x => x.AccountGroupId,
                        principalTable: "AccountGroup",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // FinancialYear is referenced with Restrict by AccountGroup, Sanad and Hesab,
                    // so a year can be deleted only after all three kinds of rows that name it are
                    // gone.
                    table.ForeignKey(
                        name: "FK_Hesab_FinancialYear_FinancialYearId",
                        column: x => x.FinancialYearId,
                        principalTable: "FinancialYear",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Self-reference with Restrict: a Hesab that has children cannot be deleted,
                    // so a subtree must be removed from the leaves upward. For example, if 10 is
                    // the parent of 11, deleting 10 first fails, while deleting 11 and then 10
                    // succeeds, provided neither is used by a SanadItem.
                    table.ForeignKey(
                        name: "FK_Hesab_Hesab_ParentId",
                        column: x => x.ParentId,
                        principalTable: "Hesab",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Only identity is checked here. Nothing makes a child and its parent share
                    // CompanyId or FinancialYearId, or makes CompanyId match that of the
                    // FinancialYear.
                    table.ForeignKey(
                        name: "FK_Hesab_MyCompany_CompanyId",
                        column: x => x.CompanyId,
                        principalTable: "MyCompany",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // HesabFloatingTafsil rows attach rules to a Hesab. Each row names a
            // FloatingTafsilType, an IsRequired flag and a Position, and the two unique indexes
            // below keep both the type and the position distinct within one Hesab.
            migrationBuilder.CreateTable(
                name: "HesabFloatingTafsil",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    HesabId = table.Column<int>(type: "INTEGER", nullable: false),
                    FloatingTafsilType = table.Column<int>(type: "INTEGER", nullable: false),
                    IsRequired = table.Column<bool>(type: "INTEGER", nullable: false),
                    Position = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HesabFloatingTafsil", x => x.Id);
                    // Cascade: deleting a Hesab removes its HesabFloatingTafsil rows along with
                    // it. The Restrict keys from SanadItem still block that delete whenever the
                    // Hesab is used by any item.
                    table.ForeignKey(
                        name: "FK_HesabFloatingTafsil_Hesab_HesabId",
                        column: x => x.HesabId,
                        principalTable: "Hesab",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each SanadItem belongs to one Sanad, posts to one Hesab, and has three optional
            // FloatingTafsil slots. The snapshot columns are plain text with no foreign key, so a
            // later change to a Hesab or FloatingTafsil title does not alter them. The two amount
            // columns are both non-null, and no constraint relates them or checks that a Sanad's
            // totals agree. SQLite gives decimal(18,2) NUMERIC affinity but enforces neither the
            // precision nor the scale.
            migrationBuilder.CreateTable(
                name: "SanadItem",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    FloatingTafsil1Id = table.Column<int>(type: "INTEGER", nullable: true),
                    FloatingTafsil2Id = table.Column<int>(type: "INTEGER", nullable: true),
                    FloatingTafsil3Id = table.Column<int>(type: "INTEGER", nullable: true),
                    HesabId = table.Column<int>(type: "INTEGER", nullable: false),
                    SanadId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    HesabCodeSnapshot = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    HesabTitleSnapshot = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    MablaghBedehkar = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    MablaghBestankar = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    ModifiedBy = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    ModifiedDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ProjectCode = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    ReferenceCode = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    SharhRadif = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    Tafsil1TitleSnapshot = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Tafsil2TitleSnapshot = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Tafsil3TitleSnapshot = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SanadItem", x => x.Id);
                    // The three FloatingTafsil keys are separate Restrict links to the same table:
                    // a FloatingTafsil used in any slot of any SanadItem cannot be deleted.
                    // Nothing stops one FloatingTafsil from filling two slots of the same row.
                    table.ForeignKey(
                        name: "FK_SanadItem_FloatingTafsil_FloatingTafsil1Id",
                        column: x => x.FloatingTafsil1Id,
                        principalTable: "FloatingTafsil",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_SanadItem_FloatingTafsil_FloatingTafsil2Id",
                        column: x => x.FloatingTafsil2Id,
                        principalTable: "FloatingTafsil",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_SanadItem_FloatingTafsil_FloatingTafsil3Id",
                        column: x => x.FloatingTafsil3Id,
                        principalTable: "FloatingTafsil",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict: a Hesab used by any SanadItem cannot be deleted, even though its
                    // own HesabFloatingTafsil rows would cascade.
                    table.ForeignKey(
                        name: "FK_SanadItem_Hesab_HesabId",
                        column: x => x.HesabId,
                        principalTable: "Hesab",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade: deleting a Sanad deletes all of its SanadItem rows. Together with
                    // Hesab to HesabFloatingTafsil, this is one of only two cascading links among
                    // the ledger tables.
                    table.ForeignKey(
                        name: "FK_SanadItem_Sanad_SanadId",
                        column: x => x.SanadId,
                        principalTable: "Sanad",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes are created only after every table exists. Down has no DropIndex calls,
            // because dropping a table removes its indexes with it.
            migrationBuilder.CreateIndex(
                name: "IX_AccountGroup_CompanyId",
                table: "AccountGroup",
                column: "CompanyId");

            migrationBuilder.CreateIndex(
                name: "IX_AccountGroup_FinancialYearId",
                table: "AccountGroup",
                column: "FinancialYearId");

            // The Name is unique per company and year, but SQLite treats NULLs as distinct in a
            // unique index. Two groups with the same Name and a null FinancialYearId therefore do
            // not collide. With CompanyId 1 and FinancialYearId 2 both set, a second group of the
            // same Name is rejected.
            migrationBuilder.CreateIndex(
                name: "IX_AccountGroup_Name_CompanyId_FinancialYearId",
                table: "AccountGroup",
                columns: new[] { "Name", "CompanyId", "FinancialYearId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_FinancialYear_CompanyId",
                table: "FinancialYear",
                column: "CompanyId");

            // Title is unique within one company: company 1 cannot hold two years with the same
            // Title, while company 2 may reuse it. Because this index leads with Title, the
            // single-column CompanyId index above is what serves the foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_FinancialYear_Title_CompanyId",
                table: "FinancialYear",
                columns: new[] { "Title", "CompanyId" },
                unique: true);

            // Code is nullable, and SQLite lets NULLs repeat under a unique index, so a company
            // may hold any number of rows without a Code. Two rows with Code A1 in company 5
            // conflict, while company 6 may also use A1.
            migrationBuilder.CreateIndex(
                name: "IX_FloatingTafsil_Code_CompanyId",
                table: "FloatingTafsil",
                columns: new[] { "Code", "CompanyId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_FloatingTafsil_CompanyId",
                table: "FloatingTafsil",
                column: "CompanyId");

            migrationBuilder.CreateIndex(
                name: "IX_Hesab_AccountGroupId",
                table: "Hesab",
                column: "AccountGroupId");

            // Code is unique per company and financial year, so the same Code may exist once in
            // each year of a company. Because this index leads with Code, the separate CompanyId
            // and FinancialYearId indexes around it serve the foreign keys.
            migrationBuilder.CreateIndex(
                name: "IX_Hesab_Code_CompanyId_FinancialYearId",
                table: "Hesab",
                columns: new[] { "Code", "CompanyId", "FinancialYearId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Hesab_CompanyId",
                table: "Hesab",
                column: "CompanyId");

            migrationBuilder.CreateIndex(
                name: "IX_Hesab_FinancialYearId",
                table: "Hesab",
                column: "FinancialYearId");

            // Serves the self-reference, so finding a Hesab's children and checking the Restrict
            // on delete do not scan the table.
            migrationBuilder.CreateIndex(
                name: "IX_Hesab_ParentId",
                table: "Hesab",
                column: "ParentId");

            // Within one Hesab each FloatingTafsilType may appear only once: for HesabId 7, a
            // second row with FloatingTafsilType 2 is rejected. Both unique indexes lead with
            // HesabId and also cover its foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_HesabFloatingTafsil_HesabId_FloatingTafsilType",
                table: "HesabFloatingTafsil",
                columns: new[] { "HesabId", "FloatingTafsilType" },
                unique: true);

            // Positions are unique per Hesab as well. If HesabId 7 holds Position 1 for type 2,
            // adding type 3 at Position 1 fails. Swapping two rows' positions with separate
            // updates can hit this index midway unless one row first moves to a free Position.
            migrationBuilder.CreateIndex(
                name: "IX_HesabFloatingTafsil_HesabId_Position",
                table: "HesabFloatingTafsil",
                columns: new[] { "HesabId", "Position" },
                unique: true);

            // Lets SQLite find one license's activations, and apply the cascade on delete, without
            // scanning LicenseActivation.
            migrationBuilder.CreateIndex(
                name: "IX_LicenseActivation_LicenseInfoId",
                table: "LicenseActivation",
                column: "LicenseInfoId");

            // Not unique, so two companies may share a Name; of MyCompany's columns, only Tins
            // must be distinct.
            migrationBuilder.CreateIndex(
                name: "IX_MyCompany_Name",
                table: "MyCompany",
                column: "Name");

            // Tins is unique across all companies, so inserting a second company with an equal
            // Tins fails. No collation is declared, so SQLite's default BINARY comparison applies
            // and values that differ only in letter case count as different.
            migrationBuilder.CreateIndex(
                name: "IX_MyCompany_Tins",
                table: "MyCompany",
                column: "Tins",
                unique: true);

            // This index leads with CompanyId, so it covers the Sanad-to-company foreign key as
            // well as lookups by company, year and Mah. It is not unique, so many Sanad rows may
            // share a Mah.
            migrationBuilder.CreateIndex(
                name: "IX_Sanad_CompanyId_FinancialYearId_Mah",
                table: "Sanad",
                columns: new[] { "CompanyId", "FinancialYearId", "Mah" });

            // Needed on its own because every other Sanad index that contains FinancialYearId does
            // not start with it.
            migrationBuilder.CreateIndex(
                name: "IX_Sanad_FinancialYearId",
                table: "Sanad",
                column: "FinancialYearId");

            // ShomareSanad is unique within one company and financial year: two Sanad rows in
            // company 1, year 4 cannot both carry 12, though year 5 may. The column is text, so 12
            // and 012 are different values here.
            migrationBuilder.CreateIndex(
                name: "IX_Sanad_ShomareSanad_CompanyId_FinancialYearId",
                table: "Sanad",
                columns: new[] { "ShomareSanad", "CompanyId", "FinancialYearId" },
                unique: true);

            // ShomareSanadFinal is a nullable int, and SQLite lets NULLs repeat under a unique
            // index, so any number of rows without a final number never conflict. Once set, the
            // number must be unique per company and year.
            migrationBuilder.CreateIndex(
                name: "IX_Sanad_ShomareSanadFinal_CompanyId_FinancialYearId",
                table: "Sanad",
                columns: new[] { "ShomareSanadFinal", "CompanyId", "FinancialYearId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_SanadItem_FloatingTafsil1Id",
                table: "SanadItem",
                column: "FloatingTafsil1Id");

            // Each tafsil slot gets a single-column index for its foreign key and a composite with
            // HesabId for finding items by that tafsil together with a Hesab. The same pair is
            // repeated for slots 2 and 3.
            migrationBuilder.CreateIndex(
                name: "IX_SanadItem_FloatingTafsil1Id_HesabId",
                table: "SanadItem",
                columns: new[] { "FloatingTafsil1Id", "HesabId" });

            migrationBuilder.CreateIndex(
                name: "IX_SanadItem_FloatingTafsil2Id",
                table: "SanadItem",
                column: "FloatingTafsil2Id");

            migrationBuilder.CreateIndex(
                name: "IX_SanadItem_FloatingTafsil2Id_HesabId",
                table: "SanadItem",
                columns: new[] { "FloatingTafsil2Id", "HesabId" });

            migrationBuilder.CreateIndex(
                name: "IX_SanadItem_FloatingTafsil3Id",
                table: "SanadItem",
                column: "FloatingTafsil3Id");

            migrationBuilder.CreateIndex(
                name: "IX_SanadItem_FloatingTafsil3Id_HesabId",
                table: "SanadItem",
                columns: new[] { "FloatingTafsil3Id", "HesabId" });

            migrationBuilder.CreateIndex(
                name: "IX_SanadItem_HesabId",
                table: "SanadItem",
                column: "HesabId");

            // Not unique, so one Sanad may post to the same Hesab on several rows. The index
            // supports finding a Hesab's items within a given Sanad.
            migrationBuilder.CreateIndex(
                name: "IX_SanadItem_HesabId_SanadId",
                table: "SanadItem",
                columns: new[] { "HesabId", "SanadId" });

            // Id is already the primary key, so this uniqueness can never be violated. The index
            // orders a Sanad's items by Id and covers the SanadId foreign key, which has no
            // single-column index.
            migrationBuilder.CreateIndex(
                name: "IX_SanadItem_SanadId_Id",
                table: "SanadItem",
                columns: new[] { "SanadId", "Id" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops each table before any table it references. HesabFloatingTafsil,
            // LicenseActivation and SanadItem are not referenced by any table, so they go first;
            // MyCompany, which every ledger table references, goes last. Running Down discards all
            // rows in these tables.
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

            // Hesab goes after SanadItem and HesabFloatingTafsil, which reference it, and before
            // AccountGroup, FinancialYear and MyCompany, which it references. Its self-reference
            // does not affect the order.
            migrationBuilder.DropTable(
                name: "Hesab");

            migrationBuilder.DropTable(
                name: "Sanad");

            migrationBuilder.DropTable(
                name: "AccountGroup");

            migrationBuilder.DropTable(
                name: "FinancialYear");

            // MyCompany is dropped last because FinancialYear, FloatingTafsil, AccountGroup, Sanad
            // and Hesab all hold foreign keys to it.
            migrationBuilder.DropTable(
                name: "MyCompany");
        }

        /// <summary>
        /// Rebuilds the entity model that this migration leaves behind, naming entity types by
        /// string rather than by CLR type. The first group of Entity calls declares properties,
        /// keys, indexes and table names; the second group declares the relationships and their
        /// delete behaviours on the same entity types. Lengths, nullability, indexes and delete
        /// rules here mirror those in Up.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Only an annotation on the model; it is not written to the database as schema.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.3.0-rtm-25064.12");

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.AccountGroup", b =>
                {
                    // ValueGeneratedOnAdd lets the database assign Id on insert, and EF Core reads
                    // the value back after saving, so new entities need no preset key.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    // The int? types on CompanyId and FinancialYearId are what make these columns
                    // nullable in Up.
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

            // StartDateUnix and EndDateUnix are plain long properties with no conversion, matching
            // the INTEGER columns in Up.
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

            // Code has a maximum length but no IsRequired, which is why its column is nullable and
            // why the unique (Code, CompanyId) index admits repeated null Codes.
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

            // ParentId is declared here as a scalar property. Its link back to Hesab, with the
            // ParentAccount and Children navigations, is set up in the relationship part further
            // down.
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

            // No separate HesabId index appears because both unique indexes begin with HesabId.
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

            // Apart from the key, LicenseInfo has no index, so a lookup by LicenseKey scans the
            // table. RegisteredTo and Signature have neither a length nor IsRequired, so they map
            // to unbounded nullable TEXT.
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

            // Tins is required without HasMaxLength, so it maps to unbounded TEXT, unlike Name,
            // which is capped at 200.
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

            // TarikhSanadShamsi is a required string of at most 10 characters and TarikhSanadUnix
            // a separate long; the model declares no link or conversion between them.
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

            // HasColumnType fixes both amount columns to decimal(18,2); without it they would get
            // the provider's default store type for decimal.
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

            // From here the Entity calls add relationships to the types declared above. HasOne
            // with only a type name gives AccountGroup no navigation to MyCompany or
            // FinancialYear; the AccountGroups collections on those principals are the only way
            // across.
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

            // On Hesab, only the AccountGroup and ParentAccount links have a navigation; the
            // company and year are reached only from their Hesabs collections.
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

                    // ParentAccount and Children are the two ends of the self-reference. Restrict
                    // keeps EF Core from cascading deletes through the tree, in line with the
                    // foreign key created in Up.
                    b.HasOne("Lantavia.Core.Models.DataBase.Hesab", "ParentAccount")
                        .WithMany("Children")
                        .HasForeignKey("ParentId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.HesabFloatingTafsil", b =>
                {
                    // Cascade makes EF Core delete tracked HesabFloatingTafsil rows together with
                    // their Hesab, in step with ON DELETE CASCADE in the database.
                    b.HasOne("Lantavia.Core.Models.DataBase.Hesab", "Hesab")
                        .WithMany("FloatingTafsilRules")
                        .HasForeignKey("HesabId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.LicenseActivation", b =>
                {
                    // Cascade here means that removing a tracked LicenseInfo also marks its loaded
                    // Activations deleted, matching the database rule.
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

                    // Sanad can navigate to its FinancialYear but not to its MyCompany.
                    b.HasOne("Lantavia.Core.Models.DataBase.FinancialYear", "FinancialYear")
                        .WithMany("Sanads")
                        .HasForeignKey("FinancialYearId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Lantavia.Core.Models.DataBase.SanadItem", b =>
                {
                    // Three relationships between the same two types each need their own inverse
                    // collection, SanadItemsAsTafsil1 to 3, so EF Core can tell the slots apart.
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

                    // Removing a tracked Sanad marks its loaded SanadItems deleted, and the
                    // database cascade removes any items that were not loaded.
                    b.HasOne("Lantavia.Core.Models.DataBase.Sanad", "Sanad")
                        .WithMany("SanadItems")
                        .HasForeignKey("SanadId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
