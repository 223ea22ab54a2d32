/*
 * Decides whether the application may proceed by checking the system date against time obtained
 * over the network. Every failure shows a right-to-left message box and returns false. The public
 * entry point EnsureValidDate delegates to the variant that first initializes TrustedTimeProvider
 * and then asks DateCheckerUseInternetJustFirst. The internet-only variant built on DateChecker is
 * not called from here. Callers that get false can use ShowMessage to tell the user which report
 * was blocked.
 */
using System;
using System.Windows;
using Lantavia.Business.Security;

namespace Lantavia.UI.Helper
{
    public static class DateValidationManager
    {

        public static bool EnsureValidDate()
        {
            // Changing the check strategy means changing only this call;
            // EnsureValidDateBaseOnJustInternet stays available as the alternative.
            return EnsureValidDateBaseOnInternetAndStopwatch();

        }
        private static bool EnsureValidDateBaseOnJustInternet()
        {
            try
            {
                var result = DateChecker.CheckSystemDate();

                // CanMakeReport false means the date check failed, so the expiry warning is shown
                // and the caller is refused.
                if (!result.CanMakeReport)
                {
                    MessageBox.Show(
                        $"این نسخه نرم\u200Cافزار دمو است و مدت اعتبار آن پایان یافته است، برای دریافت نسخه اصلی لطفاً با شماره 09000000000 تماس حاصل فرمایید و یا در شبکه های اجتماعی پیام دهید",
                        "پایان اعتبار",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        MessageBoxResult.OK,
                        MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading
                    );
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the check, including network failures, counts as a refusal,
                // and its message is appended after the explanation lines.
                MessageBox.Show(
                    $" .امکان دریافت اطلاعات از سرور نیست، لطفا از داشتن ارتباط با اینترنت مطمئن شوید {Environment.NewLine} دقت بفرمایید، در این حالت امکان ثبت سند و گزارش گیری در نرم افزار وجود ندارد {Environment.NewLine}برای اطلاعات بیشتر در شبکه های اجتماعی یا تماس با شماره 09000000000 با ما در تماس باشید {Environment.NewLine}{ex.Message}",
                    "خطا",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading
                );
                return false;
            }
        }

        private static bool EnsureValidDateBaseOnInternetAndStopwatch()
        {
            try
            {
                // Initialization must succeed before DateCheckerUseInternetJustFirst is consulted;
                // a false result stops here with a warning and never reaches the date check.
                bool isTimeOk = TrustedTimeProvider.Initialize();
                if (!isTimeOk)
                {
                    MessageBox.Show(
                        "خطا در دریافت زمان از اینترنت. لطفاً دوباره تلاش کنید.",
                        "عدم دسترسی به زمان اینترنت",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        MessageBoxResult.OK,
                        MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading
                    );
                    return false;
                }

                // Runs only after the time source has initialized, and CanMakeReport alone decides
                // the outcome.
                var result = DateCheckerUseInternetJustFirst.CheckSystemDate();
                if (!result.CanMakeReport)
                {
                    MessageBox.Show(
                        $"  مدت اعتبار این نسخه نرم\u200Cافزار پایان یافته است، برای دریافت نسخه بروز لطفاً با شماره 09000000000 تماس حاصل فرمایید و یا در شبکه\u200Cهای اجتماعی پیام دهید.",
                        "پایان اعتبار",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        MessageBoxResult.OK,
                        MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading
                    );
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from either Initialize or CheckSystemDate land here, so the user sees
                // a connection error plus the raw exception message, and the method returns false.
                MessageBox.Show(
                    $"امکان دریافت اطلاعات از سرور نیست، لطفاً از داشتن ارتباط با اینترنت مطمئن شوید." +
                    $"{Environment.NewLine}در این حالت امکان ثبت سند و گزارش\u200Cگیری در نرم\u200Cافزار وجود ندارد." +
                    $"{Environment.NewLine}برای اطلاعات بیشتر در شبکه\u200Cهای اجتماعی یا تماس با شماره 09000000000 با ما در ارتباط باشید." +
                    $"{Environment.NewLine}{ex.Message}",
                    "خطا",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading
                );
                return false;
            }
        }
        /// <summary>
        /// Shows a warning naming the refused action; a null reportName is interpolated as empty,
        /// which leaves the sentence without its subject.
        /// </summary>
        public static void ShowMessage(string reportName = null)
        {
            string message = $"اعتبارسنجی نرم\u200Cافزار با موفقیت انجام نشد؛ در نتیجه امکان  {reportName}وجود ندارد.";

            MessageBox.Show(
                message,
                "خطای اعتبارسنجی",
                MessageBoxButton.OK,
                MessageBoxImage.Warning,
                MessageBoxResult.OK,
                MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading
            );
        }

    }
}
