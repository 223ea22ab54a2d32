/*
 * Holds the plain data shapes of a backup and has no behaviour of its own: one BackupFileDto root
 * with a single company record and a flat list for each kind of record. Every list starts out
 * empty, so an instance built in code never has a null collection. Records refer to each other
 * only through integer ids, not object references. For example, SanadItemDto.SanadId and HesabId,
 * HesabDto.ParentId and AccountGroupId, and HesabFloatingTafsilDto.HesabId must each match an Id
 * in the same file for the link to resolve.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;

namespace Lantavia.Business.Services
{
    /// <summary>
    /// DTO کامل پشتیبان‌گیری برای export/import
    /// </summary>
    public class BackupFileDto
    {
        /// <summary>
        /// نسخه اسکیمای فایل — برای مهاجرت‌های آینده
        /// </summary>
        public string SchemaVersion { get; set; } = "1.0";

        /// <summary>
        /// تاریخ export
        /// </summary>
        public DateTime ExportedAtUtc { get; set; }

        /// <summary>
        /// اطلاعات شرکت
        /// </summary>
        public CompanyDto Company { get; set; }

        /// <summary>
        /// سال‌های مالی
        /// </summary>
        public List<FinancialYearDto> FinancialYears { get; set; } = new List<FinancialYearDto>();

        /// <summary>
        /// گروه‌های حساب — شامل گروه‌های اصلی و سفارشی کاربر
        /// </summary>
        public List<AccountGroupDto> AccountGroups { get; set; } = new List<AccountGroupDto>();

        /// <summary>
        /// درخت حساب‌ها
        /// </summary>
        public List<HesabDto> Hesabs { get; set; } = new List<HesabDto>();

        /// <summary>
        /// تفصیل های شناور
        /// </summary>
        public List<FloatingTafsilDto> FloatingTafsils { get; set; } = new List<FloatingTafsilDto>();

        /// <summary>
        /// نسبت حساب‌ها به تفصیل‌های شناور
        /// </summary>
        public List<HesabFloatingTafsilDto> HesabFloatingTafsils { get; set; } = new List<HesabFloatingTafsilDto>();

        /// <summary>
        /// اسناد حسابداری
        /// </summary>
        public List<SanadDto> Sanads { get; set; } = new List<SanadDto>();

        /// <summary>
        /// بندهای سندها
        /// </summary>
        public List<SanadItemDto> SanadItems { get; set; } = new List<SanadItemDto>();
    }

    /// <summary>
    /// The single company record in a backup. Unlike the other sections it is not a list and has no
    /// initializer, so Company stays null until it is assigned.
    /// </summary>
    public class CompanyDto
    {
        public int Id { get; set; }
        public string Tins { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Address { get; set; }
        public bool IsActive { get; set; }
    }

    public class FinancialYearDto
    {
        public int Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// The year bounds are long values, unlike the DateTime audit fields elsewhere. Any code
        /// reading them must use the same conversion that wrote them.
        /// </summary>
        public long StartDateUnix { get; set; }
        public long EndDateUnix { get; set; }
        public bool IsActive { get; set; }
        public bool IsDefault { get; set; }
        public bool IsClosed { get; set; }
    }

    /// <summary>
    /// گروه حساب — شامل هر دو نوع سیستم و سفارشی
    /// </summary>
    public class AccountGroupDto
    {
        public int Id { get; set; }
        public string Name { get; set; }          // فرهنگ-مستقل
        public Lantavia.Core.Enums.AccountGroupType? SystemType { get; set; } // null = سفارشی
        public int Order { get; set; }
        /// <summary>
        /// Nullable, unlike HesabDto.FinancialYearId, so a group may belong to no year while every
        /// Hesab carries one.
        /// </summary>
        public int? FinancialYearId { get; set; }
        public Lantavia.Core.Enums.MahiyatHesab DefaultMahiyat { get; set; }
        public Lantavia.Core.Enums.FinancialStatementType? FinancialStatementType { get; set; }
    }

    public class HesabDto
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Points at another HesabDto.Id in the same Hesabs list, and is null for a root. FullPath
        /// and LevelDepth are stored beside it rather than derived here, so any change to the tree
        /// must keep all three consistent.
        /// </summary>
        public int? ParentId { get; set; }
        /// <summary>
        /// Refers to an AccountGroupDto.Id in AccountGroups; null leaves the Hesab without a group.
        /// </summary>
        public int? AccountGroupId { get; set; }
        public Lantavia.Core.Enums.HesabLevel Level { get; set; }
        public bool CanPost { get; set; }
        public bool IsActive { get; set; }
        public int FinancialYearId { get; set; }
        public string FullPath { get; set; }
        public int LevelDepth { get; set; }
        /// <summary>
        /// Nullable, while AccountGroupDto.DefaultMahiyat always holds a value. Nothing here fills
        /// a missing Mahiyat from the group.
        /// </summary>
        public Lantavia.Core.Enums.MahiyatHesab? Mahiyat { get; set; }
        public Lantavia.Core.Enums.TafsilFloatingRequirement TafsilFloatingRequirement { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }

    public class FloatingTafsilDto
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public Lantavia.Core.Enums.FloatingTafsilType Type { get; set; }
        public bool IsActive { get; set; }
        public string ExtraInfo { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }

    public class HesabFloatingTafsilDto
    {
        public int Id { get; set; }
        /// <summary>
        /// Links a HesabDto.Id to a FloatingTafsilType rather than to a particular
        /// FloatingTafsilDto id, so one row covers a whole type.
        /// </summary>
        public int HesabId { get; set; }
        public Lantavia.Core.Enums.FloatingTafsilType FloatingTafsilType { get; set; }
        public bool IsRequired { get; set; }
        public int Position { get; set; }
    }

    public class SanadDto
    {
        public int Id { get; set; }
        public string ShomareSanad { get; set; }
        /// <summary>
        /// ShomareSanad is text and ShomareSanadFinal is an optional integer. They are independent
        /// fields, and nothing here derives one from the other.
        /// </summary>
        public int? ShomareSanadFinal { get; set; }
        /// <summary>
        /// TarikhSanadUnix and TarikhSanadShamsi are two separate fields that nothing in these
        /// classes keeps in step.
        /// </summary>
        public long TarikhSanadUnix { get; set; }
        public string TarikhSanadShamsi { get; set; }
        public string SharhSanad { get; set; }
        public Lantavia.Core.Enums.VaziatSanadEnum VaziatSanad { get; set; }
        public Lantavia.Core.Enums.NoeSanadEnum NoeSanad { get; set; }
        public int FinancialYearId { get; set; }
        public int? Mah { get; set; }
        public bool IsReversed { get; set; }
        public bool IsAdjustingEntry { get; set; }
        public Lantavia.Core.Enums.SanadSourceSystemEnum SourceSystem { get; set; }
        public string ReferenceNumber { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }

    public class SanadItemDto
    {
        public int Id { get; set; }
        /// <summary>
        /// SanadId must match a SanadDto.Id and HesabId a HesabDto.Id from the same backup, or the
        /// item has no parent.
        /// </summary>
        public int SanadId { get; set; }
        public int HesabId { get; set; }
        /// <summary>
        /// The snapshot strings are copies stored with the item, apart from the Hesab record. They
        /// keep whatever text they were given even if that Hesab's Code or Title differs.
        /// </summary>
        public string HesabCodeSnapshot { get; set; }
        public string HesabTitleSnapshot { get; set; }
        public string SharhRadif { get; set; }
        /// <summary>
        /// Each item has two separate amounts. Decimal keeps values such as 0.1 exact, so totals
        /// built from them avoid binary rounding.
        /// </summary>
        public decimal MablaghBedehkar { get; set; }
        public decimal MablaghBestankar { get; set; }
        public string ReferenceCode { get; set; }
        public string ProjectCode { get; set; }
        /// <summary>
        /// Up to three optional links to a FloatingTafsilDto.Id, each with its own title snapshot
        /// further down.
        /// </summary>
        public int? FloatingTafsil1Id { get; set; }
        public int? FloatingTafsil2Id { get; set; }
        public int? FloatingTafsil3Id { get; set; }
        public string Tafsil1TitleSnapshot { get; set; }
        public string Tafsil2TitleSnapshot { get; set; }
        public string Tafsil3TitleSnapshot { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
}
