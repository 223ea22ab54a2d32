/*
 * Builds the help entry for a purchase with value added tax, in which the net amount and the tax
 * are posted as separate debits.
 */
using System.Collections.ObjectModel;
using Lantavia.Core.Enums;
using Lantavia.Core.Models.UI.Help;

namespace Lantavia.UI.ViewModels.Help;

public static class PurchaseHelpWithVat
{
    /// <summary>
    /// The example uses 9% of 100,000,000, which is 9,000,000. The seller is credited with the
    /// 109,000,000 total, so debits equal credits.
    /// </summary>
    public static HelpItem Create()
    {
        return new HelpItem
        {
            Id = "Purchase_WithVAT",
            Title = "خرید با ارزش افزوده",
            Category = "سند زدن",
            Icon = "FileDocumentEditOutline",
            Sections = new ObservableCollection<HelpSection>
            {
                new HelpSection
                {
                    Header = "توضیح",
                    Type = HelpSectionType.Paragraph,
                    Text = "در خرید با VAT، مبلغ خالص و مالیات به‌صورت جداگانه ثبت می‌شوند."
                },
                new HelpSection
                {
                    Header = "مثال سند خرید با VAT",
                    Type = HelpSectionType.Example,
                    IsTable = true,
                    TableRows = new ObservableCollection<HelpTableRow>
                    {
                        new HelpTableRow { Account = "هزینه خرید", Debit = 100000000, Credit = 0 },
                        new HelpTableRow { Account = "VAT خرید", Debit = 9000000, Credit = 0 },
                        new HelpTableRow { Account = "فروشنده", Debit = 0, Credit = 109000000 }
                    }
                }
            }
        };
    }
}
