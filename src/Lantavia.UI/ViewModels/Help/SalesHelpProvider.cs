/*
 * Builds two sales help entries, one without VAT and one with 9% VAT. Each pairs explanatory text
 * with a balanced journal-entry table.
 */
using System.Collections.ObjectModel;
using Lantavia.Core.Enums;
using Lantavia.Core.Models.UI.Help;

namespace Lantavia.UI.ViewModels.Help;

public static class SalesHelpProvider
{
    /// <summary>
    /// The no-VAT entry has a Step section whose numbered steps are separated by newline
    /// characters. Its table debits the customer and credits sales revenue by the same 8,000,000.
    /// </summary>
    public static HelpItem CreateNoVat() => new HelpItem
    {
        Id = "Sales_NoVAT",
        Title = "ثبت فروش (بدون ارزش افزوده)",
        Category = "فروش",
        Icon = "StoreOutline",
        Sections = new ObservableCollection<HelpSection>
        {
            new HelpSection {
                // The order of the steps follows the table: customer debit first, then revenue
                // credit.
                Header = "مراحل فروش", Type = HelpSectionType.Step,
                Text = "1- انتخاب مشتری (بدهکار)\n2- انتخاب درآمد فروش (بستانکار)\n3- ثبت مبلغ خالص"
            },
            new HelpSection {
                Header = "سند حسابداری", IsTable = true,
                TableRows = new ObservableCollection<HelpTableRow> {
                    new HelpTableRow { Account = "حساب مشتری / نقد", Debit = 8000000, Credit = 0 },
                    new HelpTableRow { Account = "درآمد فروش کالا", Debit = 0, Credit = 8000000 }
                }
            }
        }
    };

    /// <summary>
    /// The VAT table splits the 10,900,000 invoice total debited to the customer into a 10,000,000
    /// revenue credit and a 900,000 VAT liability credit, which is 9% of the net amount.
    /// </summary>
    public static HelpItem CreateWithVat() => new HelpItem
    {
        Id = "Sales_WithVAT",
        Title = "ثبت فروش (با ارزش افزوده ۹٪)",
        Category = "فروش",
        Icon = "CashRegister",
        Sections = new ObservableCollection<HelpSection>
        {
            new HelpSection {
                // The tax text is a Paragraph; the closing section uses the Warning type.
                Header = "توضیح مالیاتی", Type = HelpSectionType.Paragraph,
                Text = "مالیات دریافت شده از مشتری امانتی است که باید در پایان فصل به سازمان پرداخت شود."
            },
            new HelpSection {
                Header = "سند حسابداری فروش", IsTable = true,
                TableRows = new ObservableCollection<HelpTableRow> {
                    new HelpTableRow { Account = "حساب مشتری (مبلغ کل فاکتور)", Debit = 10900000, Credit = 0 },
                    new HelpTableRow { Account = "درآمد فروش کالا (خالص)", Debit = 0, Credit = 10000000 },
                    new HelpTableRow { Account = "مالیات بر ارزش افزوده فروش (بدهی)", Debit = 0, Credit = 900000 }
                }
            },
            new HelpSection {
                Header = "هشدار", Type = HelpSectionType.Warning,
                Text = "عدم ثبت مالیات در فاکتورهای رسمی منجر به جریمه‌های سنگین مالیاتی می‌شود."
            }
        }
    };
}
