/*
 * Works out the application's folders from static state. Folders under the executable's directory
 * hold the shipped defaults. Folders under a per-user directory in ApplicationData, named by the
 * assembly's company and product names, hold the user's copies. That per-user root is computed
 * once at type initialisation and can be replaced through TestUserApplicationDirectory, which
 * every user-side path reads.
 */
using System;
using System.Reflection;
using System.IO;
using System.Diagnostics;

namespace Galdetor.IO
{
    public class PathSettings
    {
        private static Assembly applicationAssembly = typeof(PathSettings).Assembly;
        /// <summary>
        /// The assembly file's version info supplies the company and product folder names.
        /// </summary>
        private static FileVersionInfo applicationVersionInfo = FileVersionInfo.GetVersionInfo(applicationAssembly.Location);
        private static string userApplicationDirectory =
            // Combine with product directory.
            Path.Combine(
                // Combine with company directory.
                Path.Combine(
                    // Get AppData path.
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    applicationVersionInfo.CompanyName),
                applicationVersionInfo.ProductName);

        public static string TestUserApplicationDirectory { get; set; }
        public static string UserApplicationDirectory
        {
            get
            {
                // Any non-null value replaces the computed folder, and with it the per-user
                // config, language, preference and log paths.
                if (TestUserApplicationDirectory != null)
                {
                    return TestUserApplicationDirectory;
                }

                return userApplicationDirectory;
            }
        }

        public static string ExecutableDirectory
        {
            get { return Path.GetDirectoryName(applicationAssembly.Location); }
        }

        public static string DefaultDeviceConfigsDirectory
        {
            get { return Path.Combine(ExecutableDirectory, "config"); }
        }

        public static string DefaultUserPreferencesDirectory
        {
            get { return Path.Combine(ExecutableDirectory, "userconfig"); }
        }

        public static string DefaultLanguagesDirectory
        {
            get { return Path.Combine(ExecutableDirectory, "language"); }
        }

        /// <summary>
        /// Uses the same subfolder names as the Default properties, so each default folder has a
        /// per-user counterpart.
        /// </summary>
        public static string DeviceConfigsDirectory
        {
            get { return Path.Combine(UserApplicationDirectory, "config"); }
        }

        public static string LanguagesDirectory
        {
            get { return Path.Combine(UserApplicationDirectory, "language"); }
        }

        public static string UserPreferencesDirectory
        {
            get { return Path.Combine(UserApplicationDirectory, "userconfig"); }
        }

        /// <summary>
        /// Log files go straight into the per-user root rather than into a subfolder.
        /// </summary>
        public static string LoggerDirectory
        {
            get { return UserApplicationDirectory; }
        }
    }
}
