/*
 * Checks for .NET Framework 4.x at or above a given level. It compares the Release value under
 * HKLM's NDP v4 Full key with a minimum for that level; a missing key or a non-integer value
 * counts as not installed.
 */
namespace lordetra.deploy
{
    /// <summary>
    /// Проверка установленной версии .NET Framework 4.x по значению Release в реестре
    /// </summary>
    public static class NetFramework
    {
        public enum FWVersions
        {
            V46,
            V461,
            V462,
            V47,
            V471,
            V472,
            V48
        }

        /// <summary>
        /// Indexed by the enum's ordinal, so the order must match FWVersions: V46 maps to 393295
        /// and V48 to 528040.
        /// </summary>
        private static readonly int[] _releases = { 393295, 394254, 394802, 460798, 461308, 461808, 528040 };

        public static bool Installed(FWVersions version)
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", false))
            {
                return key?.GetValue("Release") is int release && release >= _releases[(int)version];
            }
        }
    }
}
