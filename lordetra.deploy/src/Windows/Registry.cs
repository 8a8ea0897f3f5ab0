/*
 * Writes and removes an application's entry under the HKLM Uninstall key, the list Windows shows
 * in Programs and Features. RegisterUninstall copies an AppInfo into string values plus one DWORD,
 * and UnregisterUninstall deletes the same key; both find the key from the GUID through
 * UninstallKey. Both report any exception as false instead of throwing.
 */
using System;

namespace lordetra.deploy.Windows
{
    /// <summary>
    /// Регистрация приложения в списке "Программы и компоненты"
    /// </summary>
    public static class Registry
    {
        public class AppInfo
        {
            public Guid ID { get; set; }
            public string Name { get; set; }
            public string Publisher { get; set; }
            public string About { get; set; }
            public string Icon { get; set; }
            public DateTime InstallDate { get; set; }
            /// <summary>
            /// Размер в КБ
            /// </summary>
            public long Size { get; set; }
            public Version Version { get; set; }
            public string Source { get; set; }
            public string SupportPhone { get; set; }
            public string Comments { get; set; }
            public string UninstallCommand { get; set; }
        }

        /// <summary>
        /// The subkey name is the GUID in upper case inside braces, so register and unregister
        /// always address the same key for the same ID.
        /// </summary>
        private static string UninstallKey(Guid id) =>
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{" + id.ToString().ToUpper() + "}";

        public static bool RegisterUninstall(AppInfo info)
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(UninstallKey(info.ID)))
                {
                    // Null fields are stored as empty strings, because SetValue rejects a null
                    // value.
                    key.SetValue("DisplayName", info.Name ?? "");
                    key.SetValue("Publisher", info.Publisher ?? "");
                    key.SetValue("URLInfoAbout", info.About ?? "");
                    key.SetValue("DisplayIcon", info.Icon ?? "");
                    // Stored as eight digits: year, then month, then day.
                    key.SetValue("InstallDate", info.InstallDate.ToString("yyyyMMdd"));
                    // Size is in KB and is cast to int to fit the DWORD.
                    key.SetValue("EstimatedSize", (int)info.Size, Microsoft.Win32.RegistryValueKind.DWord);
                    key.SetValue("DisplayVersion", info.Version?.ToString() ?? "");
                    key.SetValue("InstallSource", info.Source ?? "");
                    key.SetValue("HelpTelephone", info.SupportPhone ?? "");
                    key.SetValue("Comments", info.Comments ?? "");
                    key.SetValue("UninstallString", info.UninstallCommand ?? "");
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool UnregisterUninstall(Guid id)
        {
            try
            {
                // With throwOnMissingSubKey set to false, a key that does not exist still counts
                // as success.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(UninstallKey(id), false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
