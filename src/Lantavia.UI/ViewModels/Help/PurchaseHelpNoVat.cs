/*
 * Builds the help entry for recording a purchase without value added tax: a paragraph section plus
 * an example table in which a 50,000,000 debit to an expense account is balanced by an equal
 * credit to cash.
 */
using System.Collections.ObjectModel;
using Lantavia.Core.Enums;
using Lantavia.Core.Models.UI.Help;

namespace Lantavia.UI.ViewModels.Help;

public static class PurchaseHelpNoVat
{
    /// <summary>
    /// Each call returns a new HelpItem with its own section and row collections.
    /// </summary>
    public static HelpItem Create()
    {
        return new HelpItem
        {
            Id = "Purchase_NoVAT",
            Title = "خرید بدون ارزش افزوده",
            Category = "سند زدن",
            Icon = "FileDocumentEditOutline",
            Sections = new ObservableCollection<HelpSection>
            {
                new HelpSection
                {
                    Header = "توضیح",
                    Type = HelpSectionType.Paragraph,
                    Text = "در خرید بدون VAT، فقط حساب هزینه یا دارایی و حساب فروشنده ثبت می‌شود."
                },
                new HelpSection
                {
                    Header = "مثال سند خرید بدون VAT",
                    Type = HelpSectionType.Example,
                    IsTable = true,
                    TableRows = new ObservableCollection<HelpTableRow>
                    {
                        new HelpTableRow { Account = "هزینه لوازم اداری", Debit = 50000000, Credit = 0 },
                        new HelpTableRow { Account = "صندوق", Debit = 0, Credit = 50000000 }
                    }
                }
            }
        };
    }
}
