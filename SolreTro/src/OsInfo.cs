using System;

namespace SolreTro
{
    class OsInfo
    {
        /// <summary>
        /// retrieve a string value for a given registry path and key
        /// </summary>
        /// <param name="path">
        /// registry path like "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"
        /// </param>
        /// <param name="key">
        /// key like "ProductName"
        /// </param>
        /// <returns>
        /// the value of the specified registry key
        /// </returns>
        private static string HKLM_GetString(string path, string key)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path))
                {
                    if (rk == null) return "";
                    return (string)rk.GetValue(key, "");
                }
            }
            catch
            {
                return "";
            }
        }
        public static string FriendlyWindowsName
        {
            get
            {
                string ProductName = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName");
                string CSDVersion = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CSDVersion");
                if (ProductName != "")
                {
                    // Adds "Microsoft" only when the product name lacks it, and appends the
                    // service pack text when present; empty when the product name is empty.
                    return (ProductName.StartsWith("Microsoft") ? "" : "Microsoft ") + ProductName + (CSDVersion != "" ? " " + CSDVersion : "");
                }
                return "";
            }
        }

        public static string FullWindowsName
        {
            get
            {
                if (Is64Bit)
                    return FriendlyWindowsName + " (64 Bit)";
                else
                    return FriendlyWindowsName + " (32 Bit)";
            }
        }

        public static bool Is64Bit { get { return Environment.Is64BitOperatingSystem; } }
    }
}
