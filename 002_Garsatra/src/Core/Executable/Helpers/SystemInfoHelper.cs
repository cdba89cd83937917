/*
 * Reads operating system and .NET facts from the registry, WMI and a native shell function, each
 * member on its own with no shared state. GetOSFriendlyName wraps a reader that throws on a
 * missing key and turns any failure into an empty string. GetOsSerialNumber takes the serial
 * number from the first WMI operating system instance. GetOsNumber maps a version's major and
 * minor numbers to a display number. GetNetFrameworkVersion reads the installed release number and
 * maps it to a version through a descending threshold ladder.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Core.Executable.Helpers
{
    public static class SystemInfoHelper
    {
        /// <summary>
        /// The "#" entry point imports the function by ordinal rather than by name.
        /// </summary>
        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
        private static extern bool IsOS(int os);
        
        /// <summary>
        /// Never throws: a missing key, a missing value or any other failure gives an empty string.
        /// </summary>
        public static string GetOSFriendlyName()
        {
            string result = string.Empty;
            try
            {
                result = TryGetOSFriendlyName();
            }
            catch {}
            return result;
        }

        private static string TryGetOSFriendlyName()
        {
            // Chooses the view that matches the OS bitness, so a 32-bit process on 64-bit Windows
            // reads the 64-bit hive instead of the redirected one.
            var rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
            using (var key = rk.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\"))
            {
                // A missing subkey leaves key null, so productName is null and the throw below
                // runs; GetOSFriendlyName catches it.
                var productName = key?.GetValue("ProductName");
                if (productName != null) return productName.ToString();
                throw new Exception("Can't open registry.");
            }
        }

        public static string GetOsSerialNumber()
        {
            using (var osInfo = new ManagementClass("Win32_OperatingSystem"))
            using (var instances = osInfo.GetInstances())
            {
                var serialNumber = string.Empty;
                // Only the first instance is read and disposed before the loop breaks; with no
                // instances the result stays empty.
                foreach (ManagementObject os in instances)
                {
                    using (os)
                    {
                        serialNumber = os.Properties["SerialNumber"].Value.ToString();
                    }
                    break;
                }
                return serialNumber;
            }
        }
        public static bool IsWindowsServer()
        {
            return IsOS(29);
        }
        
        /// <summary>
        /// For example, 6.1 gives "7" and 6.3 gives "8.1", while 6.0 gives "Unknown"; any 10.x
        /// gives "10" whatever the minor number.
        /// </summary>
        public static string GetOsNumber(Version version)
        {
            switch (version.Major)
            {
                case 6:
                    switch (version.Minor)
                    {
                        case 1:
                            return "7";
                        case 2:
                            return "8";
                        case 3:
                            return "8.1";
                        default:
                            return "Unknown";
                    }
                case 10:
                    return "10";
                default:
                    return "Unknown";
            }
        }

        public static Version GetNetFrameworkVersion()
        {
            // Always uses the 32-bit view here, unlike the bitness-dependent choice in
            // TryGetOSFriendlyName.
            var rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            using (var key = rk.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                // If the key or the Release value is missing, Convert.ToInt32(null) gives 0, which
                // meets no threshold and throws ArgumentOutOfRangeException to the caller.
                return CheckFor45DotVersion(Convert.ToInt32(key?.GetValue("Release")));
            }
        }

        /// https://msdn.microsoft.com/en-us/library/hh925568(v=vs.110).aspx
        private static Version CheckFor45DotVersion(int releaseKey)
        {
            // Tests run from the highest minimum down, so the first match is the newest version
            // reached; for example, 461310 fails 528040 and 461808 and then passes 461308, giving
            // 4.7.1.
            if (releaseKey >= 528040)
                return new Version("4.8.0");
            if (releaseKey >= 461808)
                return new Version("4.7.2");
            if (releaseKey >= 461308)
                return new Version("4.7.1");
            if (releaseKey >= 460798)
                return new Version("4.7.0");
            if (releaseKey >= 394802)
                return new Version("4.6.2");
            if (releaseKey >= 394254)
                return new Version("4.6.1");
            if (releaseKey >= 393273)
                return new Version("4.6.0");
            if (releaseKey >= 379893)
                return new Version("4.5.2");
            if (releaseKey >= 378675)
                return new Version("4.5.1");
            if (releaseKey >= 378389)
                return new Version("4.5.0");
            // This code should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            throw new ArgumentOutOfRangeException("releaseKey");
        }
    }
}
