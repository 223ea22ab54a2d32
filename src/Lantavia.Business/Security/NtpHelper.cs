using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Lantavia.UI.Helper;

namespace Lantavia.Business.Security
{
    /// <summary>
    /// کلاس کمکی برای دریافت زمان از شبکه
    /// </summary>
    public class NtpHelper
    {
        /// <summary>
        /// دریافت زمان شبکه
        /// اولویت دریافت از سرور NTP
        /// اگر دریافت نشد گوگل
        /// اگر نشد از سرور لوکال
        /// </summary>
        /// <returns>زمان دریافت شده</returns>
        public static DateTime GetNetworkTime()
        {
            // 1️⃣ اول NTP واقعی
            try
            {
                return GetNtpServerTime();
            }
            catch
            {
                // ادامه
            }

            // 2️⃣ بعد گوگل به عنوان دومین منبع معتبر
            try
            {
                return GetGoogleTime();
            }
            catch
            {
                // ادامه
            }

          
            // 3️⃣ در نهایت زمان سرور خودت برای جلوگیری از قطع شدن
            try
            {
                var service = new UpdateService();
                return service.GetLocalServerTime();
            }
            catch
            {
                throw new Exception("Unable to retrieve network time from both NTP and Google.");
            }
        }

        /// <summary>
        /// دریافت زمان از NTP 
        /// </summary>
        public static DateTime GetNtpServerTime()
        {
            byte[] ntpData = new byte[48];
            ntpData[0] = 0x1B;  // LI=0, VN=3 (NTPv3), Mode=3 (client)

            // گرفتن آدرس پویا با Dns
            IPAddress[] addresses = Dns.GetHostEntry("pool.ntp.org").AddressList;
            IPEndPoint ipEndPoint = new IPEndPoint(addresses[0], 123);

            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.Connect(ipEndPoint);
                socket.Send(ntpData);
                socket.ReceiveTimeout = 3000;   // تا 3 ثانیه صبر میکنه
                socket.Receive(ntpData);        // Only sets the contents of the byte array
            }

            // خواندن ثانیه‌ها و کسر ثانیه
            ulong secondsSince1900 = 
                (ulong)ntpData[40] << 24 | 
                (ulong)ntpData[41] << 16 | 
                (ulong)ntpData[42] << 8  | 
                ntpData[43];
            ulong fraction = 
                (ulong)ntpData[44] << 24 | 
                (ulong)ntpData[45] << 16 | 
                (ulong)ntpData[46] << 8  | 
                ntpData[47];

            // تبدیل به میلی‌ثانیه
            double milliseconds = secondsSince1900 * 1000.0 + 
                fraction * 1000.0 / 4294967296.0;
            
            
            // محاسبه
            DateTime networkTime = new DateTime(1900, 1, 1).AddMilliseconds(milliseconds);

            return networkTime;
        }

        /// <summary>
        /// دریافت زمان گوگل در صورت خطای NTP در GetNtpServerTime
        /// </summary>
        private static DateTime GetGoogleTime()
        {
            var url = "https://www.google.com";

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "HEAD";
            request.Timeout = 3000;

            using (var response = (HttpWebResponse)request.GetResponse())
            {
                string dateString = response.Headers["Date"];

                if (!string.IsNullOrEmpty(dateString))
                {
                     DateTime time = DateTime.ParseExact(
                        dateString,
                        "ddd, dd MMM yyyy HH:mm:ss 'GMT'",
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal).ToUniversalTime();

                    return time;
                }

                throw new Exception("Date header not found");
            }
        }
        //دریافت ساعت تهران
        public static DateTime GetIranLocalTime()
        {
            DateTime utcTime = GetNetworkTime();

            // تبدیل زمان UTC به زمان محلی تهران
            var iranZone = TimeZoneInfo.FindSystemTimeZoneById("Iran Standard Time");
            DateTime iranTime = TimeZoneInfo.ConvertTimeFromUtc(utcTime, iranZone);

            return iranTime;

        }
    }
}
