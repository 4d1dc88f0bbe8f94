using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Diagnostics;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Model;
using Galdetor.Xml.Elements;

namespace Galdetor.Update
{
    #region ContentUpdater base class

    /// <summary>
    /// Base class to manage a content update.
    /// </summary>
    /// <remark>
    /// Looks for updates in and downloads content from a webserver
    /// and copies to a path on the local system.
    /// </remark>
    public abstract class ContentUpdater : IDisposable
    {
        #region ContentUpdater members

        protected ApplicationModel applicationModel;

        protected List<string> filesInTemp = new List<string>();

        protected Uri updateUri;

        protected string name;

        protected string latestVersion;

        /// <summary>
        /// Shared by all instances and assigned once per process, by the first updater constructed.
        /// </summary>
        private static System.Net.Security.RemoteCertificateValidationCallback remoteCertificateValidationCallback;

        // hosts that content is downloaded from by updaters
        private static readonly List<string> updateHosts = new List<string>();

        /// <summary>
        /// Downloads the update content and copies it to the
        /// update target location.
        /// </summary>
        public abstract void Update();

        protected abstract string CurrentVersion
        {
            get;
        }

        #endregion ContentUpdater members

        #region ContentUpdater instantiation

        /// <summary>
        /// Creates the ContentUpdater.
        /// </summary>
        /// <param name="name">The name of the content.</param>
        /// <param name="updateUrl">Adress of the webserver containing the upload.</param>
        public ContentUpdater(ApplicationModel applicationModel, string name, string updateUrl)
        {
            this.applicationModel = applicationModel;
            this.name = name;

            // Without the trailing slash, resolving "VersionInfo.xml" against this URI would
            // replace the last path segment instead of appending to it.
            if (null != updateUrl && !updateUrl.EndsWith("/"))
            {
                // a path must end with slash if we're using it to construct a URI to a file
                updateUrl += '/';
            }
            // A null or invalid URL leaves updateUri null, and Check then reports no update.
            Uri.TryCreate(updateUrl, UriKind.Absolute, out this.updateUri);

            if (null == remoteCertificateValidationCallback)
            {
                // no certificate validation callback assigned yet
                // set a callback that tolerates a host name mismatch for the update server's trusted certificate
                // this must be done once and before any web request, since it's an app-wide chore onto a static property
                remoteCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                // ServicePointManager's callback is process-wide, so it also governs HTTPS
                // requests made elsewhere in the application.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = remoteCertificateValidationCallback;
            }
        }

        #endregion

        #region ContentUpdater public methods

        /// <summary>
        /// Checks the web sever if the content that has been
        /// updated to the webserver and if its version is higher
        /// than the current version of this content on this machine.
        /// </summary>
        /// <returns>True if a newer version is found on the webserver.</returns>
        public virtual bool Check()
        {
            try
            {
                if (null != updateUri)
                {
                    // try downloading the version info on the server and see if the update version is more
                    // recent than the version currently on the local machine
                    VersionInfo versionInfo = new VersionInfo(DownloadWebFile(new Uri(this.updateUri, "VersionInfo.xml"), null, null));
                    // A missing entry for this name yields "0". latestVersion is kept so Update
                    // can record it after copying.
                    latestVersion = versionInfo.TryGetValue(this.name, "0");
                    return VersionTool.ComparisonResult.Higher == VersionTool.CompareVersions(latestVersion, CurrentVersion);
                }
                return false;
            }
            finally
            {
                // Deletes the downloaded VersionInfo.xml whether or not the comparison succeeded.
                DeleteTemporaryFiles();
            }
        }

        #endregion ContentUpdater public methods

        #region ContentUpdater protected methods

        /// <summary>
        /// Callback to customize certificate validation.
        /// </summary>
        /// <remarks>
        /// Tolerates a host name mismatch for otherwise trusted certificates of the update server.
        /// Defaults to the normal OS certificate evaluation for other subjects.
        /// </remarks>
        private static bool ValidateRemoteCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
        {
            bool isUpdateHost = false;
            HttpWebRequest request = sender as HttpWebRequest;
            if (null != request && null != certificate)
            {
                lock (updateHosts)
                {
                    // Only hosts this class has downloaded from qualify. The lock is needed
                    // because the callback can run on any request thread.
                    isUpdateHost = updateHosts.Contains(request.RequestUri.Host);
                }
            }

            // The exception applies only when the certificate's simple name equals the fixed name
            // and a name mismatch is the sole policy error; anything else falls back to requiring
            // no errors at all.
            if (isUpdateHost
                && "www.updateserver.example" == new System.Security.Cryptography.X509Certificates.X509Certificate2(certificate).GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false)
                && (policyErrors & ~System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch) == System.Net.Security.SslPolicyErrors.None)
            {
                // trusted update server certificate, only the host name may differ
                return true;
            }

            // gotta check for'em and they might be false!
            return policyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Downloads a file from a uri to the local filesystem.
        /// </summary>
        /// <param name="fileUri">Full path to the file to download.</param>
        /// <param name="userName">Username to access the file, as null if no authentication is required.</param>
        /// <param name="password">Password to be used together with a username, as null of not authenticationis required.</param>
        /// <returns>Path to the downloaded file in a temporary folder on the local path.</returns>
        protected string DownloadWebFile(Uri fileUri, string userName, string password)
        {
            // construct a temporary file path the downloaded content
            string localFile = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());

            // GetTempFileName returns a full path to a newly created empty file, so the Combine
            // above leaves it unchanged and DownloadFile overwrites it.
            WebClient webClient = new WebClient();

            // A null proxy sends requests directly, bypassing the system proxy settings.
            webClient.Proxy = null;
            // decrypt user name and password
            if (null != userName && string.Empty != userName)
                webClient.Credentials = new NetworkCredential(StringEncryptor.Decrypt(userName), StringEncryptor.Decrypt(password));
            
            // always download new; no using the cache!
            webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

            // The host is registered before the request so the validation callback sees it during
            // the TLS handshake.
            lock (updateHosts)
            {
                if (!updateHosts.Contains(fileUri.Host))
                    updateHosts.Add(fileUri.Host);
            }

            // get 'em!
            webClient.DownloadFile(fileUri, localFile);

            if (false == File.Exists(localFile))
            {
                // no findee!
                throw new ApplicationException("Failed to download update data.");
            }

            // Every download is tracked so DeleteTemporaryFiles can remove it; callers must not
            // use the path after that call.
            filesInTemp.Add(localFile);
            return localFile;
        }

        protected void DeleteTemporaryFiles()
        {
            // always clear the temp folder from files left by this class
            foreach (string filePath in this.filesInTemp)
            {
                try
                {
                    // File.Delete does not throw for a file that no longer exists, such as one
                    // renamed after download.
                    File.Delete(filePath);
                }
                catch (IOException)
                {
                    // this is NOT intended to keep us working
                    // the OS will clear jobbed temp files when needed
                }
            }
            // Files that failed with IOException are forgotten here and left on disk.
            filesInTemp.Clear();
        }

        #endregion ContentUpdater protected methods

        #region IDisposable Members

        /// <summary>
        /// Clear the temp folder of files put into it by this instance.
        /// </summary>
        public void Dispose()
        {
            DeleteTemporaryFiles();
        }

        #endregion
    }
    #endregion ContentUpdater base class

    #region InstallationUpdater class

    /// <summary>
    /// Class to manage a Galdetor installer update.
    /// </summary>
    public class InstallationUpdater : ContentUpdater
    {
        #region InstallationUpdater members

        // name of the downloaded update file.
        private string installerFilePath;
        private Uri installerUri;

        #endregion InstallationUpdater members

        #region InstallationUpdater instantiation

        /// <summary>
        /// Creates the InstallationUpdater object.
        /// </summary>
        /// <param name="applicationModel">The ApplicationModel that maintains settings for updates.</param>
        public InstallationUpdater(ApplicationModel applicationModel) : base(applicationModel, applicationModel.ApplicationName,
            applicationModel.ApplicationUpdateUrl)
        {
            // updateUri is replaced by the installer URI, so VersionInfo.xml is resolved next to
            // the installer file rather than under ApplicationUpdateUrl. An invalid installer URL
            // makes Check return false.
            Uri.TryCreate(applicationModel.InstallerUrl, UriKind.Absolute, out this.installerUri);
            this.updateUri = this.installerUri;
        }

        #endregion InstallationUpdater instantiation

        #region InstallationUpdater properties

        protected override string CurrentVersion
        {
            get { return applicationModel.ApplicationVersion; }
        }

        #endregion

        #region InstallationUpdater public methods

        /// <summary>
        /// Downloads the update content to a temporary location.
        /// </summary>
        public void DownloadUpdate()
        {
            // copy local to global
            string downloadedFilePath = DownloadWebFile(installerUri, null, null);
            // construct a viable installer file name
            installerFilePath = Path.ChangeExtension(downloadedFilePath, ".msi");
            // rename the local file
            File.Move(downloadedFilePath, installerFilePath);
        }

        /// <summary>
        /// Launches the current Galdetor installer.
        /// </summary>
        /// <remarks>
        /// The update and installation must have been downloaded before this method is called.
        /// </remarks>
        public override void Update()
        {
            try
            {
                // installerFilePath is only set by DownloadUpdate. After the rename the .msi is no
                // longer in filesInTemp, so the cleanup below leaves it for the batch file to
                // delete.
                string updaterBatFilePath = Path.ChangeExtension(installerFilePath, ".bat");
                // The batch waits for msiexec to finish, then deletes the installer and itself.
                string updaterRunCommand = "start /wait msiexec.exe /i \"" + installerFilePath + "\"" + "\ndel \"" + installerFilePath + "\"\ndel \"" + updaterBatFilePath + "\"";
                File.WriteAllText(updaterBatFilePath, updaterRunCommand);
                // Process.Start returns once the batch is launched; this process does not wait for
                // the installation.
                Process.Start(new ProcessStartInfo(updaterBatFilePath) { CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden });
            }
            finally
            {
                DeleteTemporaryFiles();
            }
        }
        #endregion InstallationUpdater public methods
    }
    #endregion InstallationUpdater class

    #region FilesUpdater class
    
    /// <summary>
    /// Class to manage updates of directories, containing files, such as device config- and language- folders.
    /// </summary>
    public class FilesUpdater : ContentUpdater
    {
        #region FilesUpdater members

        /// <summary>
        /// name must be one of these; it is also the key in VersionInfo.xml and in the application
        /// model's version store.
        /// </summary>
        public const string DeviceConfigurations = "DeviceConfigurations";
        public const string Languages = "Languages";
        public const string FieldTrialConfigurations = "FieldTrialConfigurations";

        private string targetFolder;

        private string userName;

        private string password;

        #endregion

        #region FilesUpdater creation

        public FilesUpdater(ApplicationModel applicationModel, string name, string updateUrl, string targetFolder)
            : this(applicationModel, name, updateUrl, targetFolder, null, null)
        {
        }

        public FilesUpdater(ApplicationModel applicationModel, string name, string updateUrl, string targetFolder, string userName, string password)
            : base(applicationModel, name, updateUrl)
        {
            if (DeviceConfigurations != name && Languages != name && FieldTrialConfigurations != name)
                throw new ArgumentException(string.Format("Invalid name for update content: '{0}'.", name));

            this.targetFolder = targetFolder;
            this.userName = userName;
            this.password = password;
        }

        #endregion

        #region FilesUpdater public methods

        /// <summary>
        /// Checks with the webserver if there is a new content to update.
        /// </summary>
        /// <returns>True if a new content update is available, false if not.</returns>
        public override bool Check()
        {
            try
            {
                // Same as the base check, but sends this updater's credentials.
                if (null != updateUri)
                {
                    // try downloading the version info on the server and see if the update version is more
                    // recent than the version currently on the local machine
                    VersionInfo versionInfo = new VersionInfo(DownloadWebFile(new Uri(this.updateUri, "VersionInfo.xml"), userName, password));
                    latestVersion = versionInfo.TryGetValue(this.name, "0");
                    return VersionTool.ComparisonResult.Higher == VersionTool.CompareVersions(latestVersion, CurrentVersion);
                }
                return false;
            }
            finally
            {
                DeleteTemporaryFiles();
            }
        }

        /// <summary>
        /// Updates the content to the update content.
        /// Overwrites files with the same name and adds new files is there are any.
        /// </summary>
        public override void Update()
        {
            try
            {
                // All files are downloaded before any copy starts, so a failed download leaves the
                // target folder untouched.
                foreach (KeyValuePair<string, string> updateFile in DownloadUpdateFiles())
                {
                    string targetFileName = updateFile.Key;
                    string targetFilePath = Path.Combine(targetFolder, targetFileName);
                    // Names from contents.xml are joined to the target folder; any name that
                    // resolves outside it aborts the update.
                    if (!IsInsideTargetFolder(targetFilePath))
                        throw new IOException(string.Format("Invalid update file name: '{0}'.", targetFileName));
                    // A copy failure midway leaves the earlier files overwritten and the recorded
                    // version unchanged.
                    File.Copy(updateFile.Value, targetFilePath, true);
                }
                // The version is recorded only after every file was copied.
                applicationModel.ChangeVersion(name, latestVersion);
                ApplicationExpert.Instance.SaveApplicationSettings(DataType.APPLICATION_SETTINGS);
                
            }
            finally
            {
                DeleteTemporaryFiles();
            }
        }

        #endregion;

        #region FilesUpdater properties

        protected override string CurrentVersion
        {
            get { return applicationModel.GetVersion(name); }
        }

        #endregion FilesUpdater properties

        #region FilesUpdater private methods

        /// <summary>
        /// Checks whether a file path lies within the target folder.
        /// </summary>
        /// <param name="filePath">Path of the file to check.</param>
        /// <returns>True if the file path is located inside the target folder.</returns>
        private bool IsInsideTargetFolder(string filePath)
        {
            // An empty target folder means the current directory.
            string folderPath = Path.GetFullPath(string.IsNullOrEmpty(targetFolder) ? "." : targetFolder);
            // The trailing separator keeps a sibling folder sharing the prefix, such as "Langs2"
            // against "Langs", from passing.
            if (!folderPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                folderPath += Path.DirectorySeparatorChar;
            // The comparison ignores case.
            return Path.GetFullPath(filePath).StartsWith(folderPath, StringComparison.OrdinalIgnoreCase);
        }
        
        /// <summary>
        /// Get the names of the updates files listed in directory contents file, on the webserver.
        /// </summary>
        /// <returns>A list of relative names of the files listed in the contents file on the webserver.</returns>
        private Dictionary<string, string> DownloadUpdateFiles()
        {
            Dictionary<string, string> downloadedFiles = new Dictionary<string,string>();
            foreach (string fileName in GetUpdateFileNames())
            {
                Uri fileUri = new Uri(this.updateUri, fileName);
                string localFilePath = DownloadWebFile(fileUri, userName, password);
                // A file name listed twice in contents.xml makes Add throw, which aborts the
                // update.
                downloadedFiles.Add(fileName, localFilePath);
            }
            return downloadedFiles;
        }

        /// <summary>
        /// Gets the file names of the update files listed in the content file on the server.
        /// </summary>
        /// <returns>A list of file names.</returns>
        private string[] GetUpdateFileNames()
        {
            // The downloaded contents.xml stays in filesInTemp and is deleted in Update's cleanup.
            string localContentFile = DownloadWebFile(new Uri(this.updateUri, "contents.xml"), userName, password);
            XmlSerializer reader = new XmlSerializer(typeof(DirectoryContentsRootElement));

            // open stream and read in contents
            using (Stream fileStream = File.OpenRead(localContentFile))
            {
                using (TextReader textReader = new StreamReader(fileStream))
                {
                    // this will throw a non-handled exception if the XML is a complete mess
                    return ((DirectoryContentsRootElement)reader.Deserialize(textReader)).FileNames;
                }
            }
        }
        #endregion FilesUpdater private methods
    }
    #endregion FilesUpdater class
}
