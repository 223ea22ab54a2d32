using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Business.Builder
{
    public static class AccountTreeFlatBuilder
    {
        public static async Task<List<AccountTreeFlat>> BuildAsync(
            IAccountGroupService accountGroupService,
            IApplicationStateService appState)
        {
            if (accountGroupService == null)
                throw new ArgumentNullException(nameof(accountGroupService));
            if (appState == null) throw new ArgumentNullException(nameof(appState));

            var groups = (await accountGroupService
                .GetAllWithAddSystemGroupsAsync(
                    appState.CurrentCompanyId,
                    appState.CurrentFinancialYearId,
                    true,
                    false)).ToList();

            return Build(groups);
        }

        /// <summary>
        /// تبدیل درخت حسابها به لیست جدولی ساده (هر سطر = حساب).
        /// سطر فعلی کل/معین/تفصیلی بر اساس ParentId (سلسله والدها) پر می‌شود.
        /// </summary>
        public static List<AccountTreeFlat> Build(List<AccountGroup> groups)
        {
            var list = new List<AccountTreeFlat>();
            if (groups == null || groups.Count == 0)
                return list;

            // گروه‌های سیستمی فعلی را مرتب کن (بر اساس IsSystemGroup و Order)
            var orderedGroups = groups
                .OrderBy(g => g.IsSystemGroup ? 0 : 1)
                .ThenBy(g => g.Order);

            foreach (var group in orderedGroups)
            {
                var hesabs = (group.Hesabs ?? new List<Hesab>()).ToList();
                var roots = hesabs
                    .Where(h => h.ParentId == null)
                    .OrderBy(h => h.Code);

                foreach (var root in roots)
                {
                    // سطر فعلی را نسبت به گروه فعلی مقداردهی می‌کنیم
                    var flat = new AccountTreeFlat();

                    // شروع بازگشت از خود ریشه
                    AddFlatRowsRecursive(list, group.Name, root, flat);
                }
            }

            return list;
        }

        /// <summary>
        /// currentRow را قبل از رفتن به فرزندان از خود حساب (hesab) هم پُر می‌کند
        /// </summary>
        private static void AddFlatRowsRecursive(
                        List<AccountTreeFlat> list,
                        string groupTitle,
                        Hesab hesab,
                        AccountTreeFlat currentRow)
        {
            // کپی از والد تا ریشه تفکیکی
            var row = Clone(currentRow);
            row.GroupTitle = groupTitle;

            // حالا حساب فعلی (ریز در این سطر)
            switch (hesab.Level)
            {
                case Core.Enums.HesabLevel.Kol:
                    row.KolCode = hesab.Code;
                    row.KolTitle = hesab.Title;
                    break;

                case Core.Enums.HesabLevel.Moein:
                    row.MoeinCode = hesab.Code;
                    row.MoeinTitle = hesab.Title;
                    break;

                case Core.Enums.HesabLevel.Tafsili:
                    row.TafsiliCode = hesab.Code;
                    row.TafsiliTitle = hesab.Title;
                    break;
            }

            // اگر هیچ فرزندی نداشت → ته شاخه ⇒ یک سطر نهایی
            if (hesab.Children == null || !hesab.Children.Any())
            {
                list.Add(row);
                return;
            }

            // اگر فرزند داشت → برای هر فرزند، همین row را به‌عنوان overheads می‌فرستیم
            foreach (var child in hesab.Children.OrderBy(c => c.Code))
            {
                AddFlatRowsRecursive(list, groupTitle, child, row);
            }
        }

        private static AccountTreeFlat Clone(AccountTreeFlat source)
        {
            return new AccountTreeFlat
            {
                GroupTitle = source.GroupTitle,
                KolCode = source.KolCode,
                KolTitle = source.KolTitle,
                MoeinCode = source.MoeinCode,
                MoeinTitle = source.MoeinTitle,
                TafsiliCode = source.TafsiliCode,
                TafsiliTitle = source.TafsiliTitle,
                Tafsili1Code = source.Tafsili1Code,
                Tafsili1Title = source.Tafsili1Title,
                Tafsili2Code = source.Tafsili2Code,
                Tafsili2Title = source.Tafsili2Title,
                Tafsili3Code = source.Tafsili3Code,
                Tafsili3Title = source.Tafsili3Title
            };
        }


        public static async Task<List<AccountTreeFlat>> BuildAsync1(
            IAccountGroupService _accountGroupService,
            IApplicationStateService _appState)
       {           
            var groups = (await _accountGroupService
                .GetAllWithAddSystemGroupsAsync(_appState.CurrentCompanyId, _appState.CurrentFinancialYearId, true, false)).ToList();

            var result = new List<AccountTreeFlat>();

            //   اول همه گروه‌های سیستمی رو اضافه کن
            //   بعد گروه‌های عمومی را اضافه کن
            var orderedGroups = groups
                .OrderBy(g => g.IsSystemGroup ? 0 : 1)  // 0 سیستمی، 1 عمومی
                .ThenBy(g => g.Order);                 // درون هرکدام بر اساس Order شما

            foreach (var group in orderedGroups)
            {
                var hesabs = (group.Hesabs ?? new List<Hesab>()).ToList();

                var roots = hesabs
                    .Where(h => h.ParentId == null)
                    .OrderBy(h => h.Code);

                foreach (var root in roots)
                {
                    AddFlatRowsRecursive1(result, group.Name, root);
                }
            }

            return result;
        }

        /// <summary>
        /// بازگشتی: سطر فعلی را با جزئیات حساب h پر می‌کند + والدها را از ParentAccount می‌گیرد
        /// </summary>
        private static void AddFlatRowsRecursive1(
            List<AccountTreeFlat> list,
            string groupTitle,
            Hesab h)
        {
            var row = new AccountTreeFlat
            {
                GroupTitle = groupTitle
            };

            // 🔹 اطلاعات خود این حساب (ریزترین سطح لاگیک شما)
            switch (h.Level)
            {
                case Core.Enums.HesabLevel.Kol:
                    row.KolCode = h.Code;
                    row.KolTitle = h.Title;
                    break;

                case Core.Enums.HesabLevel.Moein:
                    row.MoeinCode = h.Code;
                    row.MoeinTitle = h.Title;
                    break;

                case Core.Enums.HesabLevel.Tafsili:
                    row.TafsiliCode = h.Code;
                    row.TafsiliTitle = h.Title;
                    break;
            }

            // 🔸 از parent navigation بالا برو تا ریشه
            var p = h.ParentAccount;
            while (p != null)
            {
                switch (p.Level)
                {
                    case Core.Enums.HesabLevel.Kol:
                        if (row.KolCode == null) row.KolCode = p.Code;
                        if (row.KolTitle == null) row.KolTitle = p.Title;
                        break;

                    case Core.Enums.HesabLevel.Moein:
                        if (row.MoeinCode == null) row.MoeinCode = p.Code;
                        if (row.MoeinTitle == null) row.MoeinTitle = p.Title;
                        break;

                    case Core.Enums.HesabLevel.Tafsili:
                        if (row.TafsiliCode == null) row.TafsiliCode = p.Code;
                        if (row.TafsiliTitle == null) row.TafsiliTitle = p.Title;
                        break;
                }

                p = p.ParentAccount; // ادامه به والدِ بالاتر
            }

            // سطر ریشه/میانی
            list.Add(row);

            // اگر بچه دارد → برای هر بچه یک row جدید با همان والدِ فعلی
            if (h.Children != null && h.Children.Any())
            {
                foreach (var c in h.Children.OrderBy(c => c.Code))
                {
                    // نکته: چون sec child به navigation دسترسی دارد
                    // در بازگشتی می‌توان گفت: parent = h
                    AddFlatRowsRecursive1(list, groupTitle, c);
                }
            }
        }


    }
}
