/*
 * Builds the hardware id used for licensing by joining four parts with '|': the MAC address of the
 * first active Ethernet or Wi-Fi adapter, the system drive's volume serial, the machine name and
 * the user name. The volume serial is read through the Win32 GetVolumeInformation call. Both
 * hardware lookups swallow errors and return an empty string, so the id still forms from whatever
 * parts remain.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using Lantavia.Core.Interfaces.License;

namespace Lantavia.Business.License
{
    public class MachineInfoProvider : IMachineInfoProvider
    {
        public string GetMachineHardwareId()
        {
            string mac = GetMacAddress();
            string volSerial = GetVolumeSerialOfSystemDrive();
            string machine = Environment.MachineName;
            string user = Environment.UserName;

            string raw = mac + "|" + volSerial + "|" + machine + "|" + user;
            // The id is replaced by the first 16 hex characters of a new GUID only when every part
            // is blank once the separators and spaces are removed.
            if (string.IsNullOrWhiteSpace(raw.Replace("|", "").Replace(" ", "")))
            {
                raw = Guid.NewGuid().ToString("N").Substring(0, 16);
            }
            return raw;
        }

        private static string GetMacAddress()
        {
            try
            {
                foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                        ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        if (ni.OperationalStatus == OperationalStatus.Up)
                        {
                            var mac = ni.GetPhysicalAddress().GetAddressBytes();
                            // Adapters whose address is not 6 bytes long are skipped, and the
                            // first qualifying adapter in enumeration order wins.
                            if (mac != null && mac.Length == 6)
                            {
                                // Example: the bytes 00-1A-2B-3C-4D-5E become "001A2B3C4D5E".
                                return BitConverter.ToString(mac).Replace("-", "");
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignore, return empty
            }
            return "";
        }

        private static string GetVolumeSerialOfSystemDrive()
        {
            try
            {
                var systDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
                if (string.IsNullOrEmpty(systDir)) return "";

                // Keeps the drive letter and colon of the system folder path, so a path starting
                // with "C:" gives the root "C:\".
                var root = systDir.Substring(0, 2) + "\\"; // مثلا C:\
                if (GetVolumeInformation(
                    root,
                    null,
                    0,
                    out uint serialNumber,
                    out uint maxLen,
                    out uint flags,
                    null,
                    0))
                {
                    // X8 pads to eight uppercase hex digits, so 0x1A2B gives "00001A2B".
                    return serialNumber.ToString("X8");
                }
            }
            catch
            {
                // ignore
            }
            return "";
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool GetVolumeInformation(
            string lpRootPathName,
            StringBuilder lpVolumeNameBuffer,
            uint nVolumeNameSize,
            out uint lpVolumeSerialNumber,
            out uint lpMaximumComponentLength,
            out uint lpFileSystemFlags,
            StringBuilder lpFileSystemNameBuffer,
            uint nFileSystemNameSize);
    }
}
