/*
 * Builds two purchase help entries, one without VAT and one with 9% VAT, as HelpItem objects whose
 * sections are shown as text or as journal-entry tables. Each table balances, with total debits
 * equal to total credits.
 */
using System.Collections.ObjectModel;
using Lantavia.Core.Enums;
using Lantavia.Core.Models.UI.Help;

namespace Lantavia.UI.ViewModels.Help;

public static class PurchaseHelpProvider
{
    /// <summary>
    /// Expression-bodied, so each call constructs a new HelpItem instead of sharing one instance.
    /// </summary>
    public static HelpItem CreateNoVat() => new HelpItem
    {
        Id = "Purchase_NoVAT",
        Title = "خرید معمولی (بدون VAT)",
        Category = "خرید کالا و خدمات",
        Icon = "CartArrowDown",
        Sections = new ObservableCollection<HelpSection>
        {
            new HelpSection {
                // The table section below sets IsTable but not Type, so its Type keeps the
                // property's default value.
                Header = "توضیح", Type = HelpSectionType.Paragraph,
                Text = "این نوع ثبت برای خرید از اشخاص حقیقی غیرمشمول، خرید اقلام معاف از مالیات (مثل مواد غذایی خاص) یا هزینه‌هایی که فاکتور رسمی ندارند استفاده می‌شود."
            },
            new HelpSection {
                Header = "نمونه سند خرید", IsTable = true,
                TableRows = new ObservableCollection<HelpTableRow>
                {
                    new HelpTableRow { Account = "خرید کالا / موجودی انبار", Debit = 2000000, Credit = 0 },
                    new HelpTableRow { Account = "بانک / صندوق / فروشنده", Debit = 0, Credit = 2000000 }
                }
            }
        }
    };

    /// <summary>
    /// The table in this entry applies 9% to a net amount of 1,000,000 to get 90,000 of VAT credit.
    /// Both debits together equal the 1,090,000 credited to the seller.
    /// </summary>
    public static HelpItem CreateWithVat() => new HelpItem
    {
        Id = "Purchase_WithVAT",
        Title = "خرید رسمی (با ۹٪ VAT)",
        Category = "خرید کالا و خدمات",
        Icon = "CartPercent",
        Sections = new ObservableCollection<HelpSection>
        {
            new HelpSection {
                // A Tip section; the other text section in this entry uses the Warning type.
                Header = "نکته مالیاتی", Type = HelpSectionType.Tip,
                Text = "مالیات بر ارزش افزوده پرداختی در خرید، به عنوان 'اعتبار مالیاتی' شما محسوب شده و از بدهی مالیاتی نهایی شما در پایان فصل کسر می‌گردد."
            },
            new HelpSection {
                Header = "نمونه سند خرید رسمی", IsTable = true,
                TableRows = new ObservableCollection<HelpTableRow>
                {
                    new HelpTableRow { Account = "خرید کالا / دارایی (مبلغ خالص)", Debit = 1000000, Credit = 0 },
                    new HelpTableRow { Account = "مالیات بر ارزش افزوده خرید (اعتبار)", Debit = 90000, Credit = 0 },
                    new HelpTableRow { Account = "حساب‌های پرداختنی (فروشنده)", Debit = 0, Credit = 1090000 }
                }
            },
            new HelpSection {
                Header = "هشدار", Type = HelpSectionType.Warning,
                Text = "جهت استفاده از اعتبار مالیاتی، حتماً فاکتور باید طبق فرمت استاندارد سازمان امور مالیاتی و دارای کد اقتصادی باشد."
            }
        }
    };
}
