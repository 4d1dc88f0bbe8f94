using System.Drawing;

namespace Galdetor.Properties
{
    /// <summary>
    /// The program's resources, written by hand (no .resx): the update server addresses, the
    /// user-level passwords and the two arrow images.
    /// </summary>
    /// <remarks>
    /// Settings of this build: the update URLs point at the update stand-in on this machine
    /// (stubs/update-server, http://127.0.0.1:8765/); the passwords are this build's own and the
    /// README names them; the field-trial credentials are empty, so that download goes without
    /// credentials; the images are blank placeholders.
    /// </remarks>
    internal static class Resources
    {
        private const string UpdateServer = "http://127.0.0.1:8765/";

        private static Bitmap up;
        private static Bitmap down;

        /// <summary>
        /// The installer; its folder also holds the VersionInfo.xml checked for a new version.
        /// </summary>
        internal static string ApplicationInstallerUrl
        {
            get { return UpdateServer + "application/Galdetor.msi"; }
        }

        internal static string ApplicationUpdateUrl
        {
            get { return UpdateServer + "application/"; }
        }

        internal static string ConfigurationsUrl
        {
            get { return UpdateServer + "config/"; }
        }

        internal static string FieldTrialConfigurationsUrl
        {
            get { return UpdateServer + "fieldtrial/"; }
        }

        internal static string LanguagesUrl
        {
            get { return UpdateServer + "language/"; }
        }

        internal static string FTName
        {
            get { return string.Empty; }
        }

        internal static string FTPassword
        {
            get { return string.Empty; }
        }

        internal static string GuestPassword
        {
            get { return "guest"; }
        }

        internal static string ServicePassword
        {
            get { return "service"; }
        }

        internal static string ExpertPassword
        {
            get { return "expert"; }
        }

        internal static string FactoryPassword
        {
            get { return "factory"; }
        }

        internal static string SupervisorPassword
        {
            get { return "supervisor"; }
        }

        /// <summary>
        /// Blank 16x16 placeholder for the "move up" arrow.
        /// </summary>
        internal static Bitmap Up
        {
            get
            {
                if (up == null)
                    up = new Bitmap(16, 16);
                return up;
            }
        }

        /// <summary>
        /// Blank 16x16 placeholder for the "move down" arrow.
        /// </summary>
        internal static Bitmap Down
        {
            get
            {
                if (down == null)
                    down = new Bitmap(16, 16);
                return down;
            }
        }
    }
}
