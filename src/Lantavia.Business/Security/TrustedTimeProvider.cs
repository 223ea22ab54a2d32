/*
 * Anchors a clock to one network time reading: Initialize fetches Tehran time through NtpHelper
 * once and starts a Stopwatch, and TryGetCurrentTrustedTime adds the stopwatch's elapsed time to
 * that anchor. Readers get false until Initialize succeeds, and a failed fetch leaves it
 * uninitialized so it can be called again.
 */
using System;
using System.Diagnostics;
using Lantavia.UI.Helper;

namespace Lantavia.Business.Security
{
    public static class TrustedTimeProvider
    {
        private static DateTime _baseNtpTime;
        private static Stopwatch _stopwatch;
        private static bool _initialized;

        // این متد فقط یک بار در شروع برنامه اجرا می‌شود
        public static bool Initialize()
        {
            if (_initialized)
                return true;

            try
            {
                var ntpTime = NtpHelper.GetIranLocalTime(); // فقط یک بار

                _baseNtpTime = ntpTime;
                _stopwatch = Stopwatch.StartNew();
                _initialized = true;

                return true;
            }
            catch
            {
                return false;
            }
        }
        // این متد فقط زمان مطمین را برمیگرداند
        public static bool TryGetCurrentTrustedTime(out DateTime time)
        {
            if (!_initialized)
            {
                time = default;
                return false;
            }

            // Stopwatch time is monotonic, so later changes to the system clock do not shift this
            // value.
            time = _baseNtpTime.Add(_stopwatch.Elapsed);
            return true;
        }
    }
}
