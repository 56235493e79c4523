// Stand-in for Ixtelin.Emily.Settings' SystemInfo: this machine's values. The maker, model, SKU
// and serial come from the firmware tables where the OS shows them (/sys/class/dmi/id), else empty.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Ixtelin.Emily.Settings
{
    public class SystemInfo
    {
        public string OSName { get; } = RuntimeInformation.OSDescription;

        public string OSVersion { get; } = Environment.OSVersion.Version.ToString();

        public string Locale { get; } = CultureInfo.CurrentCulture.Name;

        public string Architecture { get; } = RuntimeInformation.OSArchitecture.ToString();

        public string Manufacturer { get; } = Firmware("sys_vendor");

        public string Model { get; } = Firmware("product_name");

        public string SKUNumber { get; } = Firmware("product_sku");

        public string SystemSN { get; } = Firmware("product_serial");

        private static string Firmware(string name)
        {
            try
            {
                return File.ReadAllText(Path.Combine("/sys/class/dmi/id", name)).Trim();
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
