/*
 * Classifies the running system's reported OS version into one of four values. Only the Win32NT
 * platform is examined, and anything no rule matches is reported as UnsupportedOS.
 */
namespace WelriRa
{
    internal class WindowsVersion
    {
        #region Public Enumerations
        /// <summary>
        /// These are the results of GetOSInfo. UnsupportedOS also serves as the fallback when no
        /// version rule applies.
        /// </summary>
        public enum WindowsVersions
        {
            Windows7_or_Greater,
            Vista,
            XP,
            UnsupportedOS
        }
        #endregion
        #region GetOSInfo()
        // ************************************************************************
        /// <summary>
        /// Determine Windows version
        /// </summary>
        /// <returns>The standard Microsoft NT platform OS Version</returns>
        /// <see>http://en.wikipedia.org/wiki/Comparison_of_Microsoft_Windows_versions</see>
        public static WindowsVersions GetOSInfo()
        {
            System.OperatingSystem osInfo = System.Environment.OSVersion;
            System.Version Version = osInfo.Version;

            // Because the result starts at UnsupportedOS, a non-NT platform or a major version
            // below 5 is rejected without needing its own assignment.
            WindowsVersions windowsversion = WindowsVersions.UnsupportedOS;

            if (osInfo.Platform == System.PlatformID.Win32NT)
            {

                switch (Version.Major)
                {
                    // For major version 5, minor 0 (5.0) stays unsupported and any other minor,
                    // such as 5.1 or 5.2, is reported as XP.
                    case 5:
                        if (Version.Minor == 0)
                        {
                            windowsversion = WindowsVersions.UnsupportedOS;
                        }
                        else
                        {
                            windowsversion = WindowsVersions.XP;
                        }
                        break;
                    case 6:
                        // Any 6.x minor above 0 is reported as Windows7_or_Greater, and major
                        // versions below 5 fall through to UnsupportedOS.
                        if (Version.Minor == 0)
                        {
                            windowsversion = WindowsVersions.Vista;
                        }
                        else
                        {
                            windowsversion = WindowsVersions.Windows7_or_Greater;
                        }
                        break;
                    // For example, a reported 10.0 is caught here and yields Windows7_or_Greater,
                    // while 4.0 leaves the default unchanged.
                    default:
                        // Major versions above 6 are later releases.
                        if (Version.Major > 6)
                        {
                            windowsversion = WindowsVersions.Windows7_or_Greater;
                        }
                        break;
                }

            }

            return windowsversion;

        }
        #endregion
    }
}
