using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using Galdetor.Model;
using Galdetor.Framework;
using Galdetor.Data;
using Galdetor.Language;
using Galdetor.IO;

namespace Galdetor.Update
{
    #region ApplicationUpdater class

    /// <summary>
    /// Singleton class to perform application updates.
    /// </summary>
    /// <remarks>
    /// There can be only one ApplicationUpdater per process.
    /// </remarks>
    public class ApplicationUpdater
    {
        #region ApplicationUpdater members

        // event delegates for thread synchronization
        private delegate void RaiseEventDelegate(ApplicationUpdaterEventHandler eventHandler, string eventMessage);

        /// <summary>
        /// When null, or when no invoke is required, events are raised on the worker thread that
        /// produced them.
        /// </summary>
        private ISynchronizeInvoke sync;

        // crosslings (and other baggage)
        private LanguageDictionary languageDictionary;
        private ApplicationModel applicationModel;

        // thread handling
        private Thread jobThread;

        // list of available updaters
        private List<ContentUpdater> availableUpdaters = new List<ContentUpdater>();

        // available updaters
        private InstallationUpdater installationUpdater;
        /// <summary>
        /// Field trial configurations share the device configuration folder, and only they carry
        /// credentials.
        /// </summary>
        private FilesUpdater configurationsUpdater;
        private FilesUpdater languagesUpdater;
        private FilesUpdater fieldTrialConfigurationsUpdater;

        // events
        public event ApplicationUpdaterEventHandler UpdateAvailable;
        public event ApplicationUpdaterEventHandler Cancelled;
        public event ApplicationUpdaterEventHandler Downloading;
        public event ApplicationUpdaterEventHandler StartingInstaller;
        public event ApplicationUpdaterEventHandler UpdateFinished;
        public event ApplicationUpdaterEventHandler Error;
        public event ApplicationUpdaterEventHandler UpdateNotAvailable;

        #endregion

        #region ApplicationUpdater initializing methods

        /// <summary>
        /// Creates the ApplicationUpdate object.
        /// </summary>
        /// <param name="applicationModel">
        /// Applicationmodel to check update facilities and opdate values.
        /// </param>
        public ApplicationUpdater(LanguageDictionary languageDictionary, ApplicationModel applicationModel, ISynchronizeInvoke sync)
        {
            this.languageDictionary = languageDictionary;
            this.applicationModel = applicationModel;
            this.sync = sync;

            this.installationUpdater = new InstallationUpdater(applicationModel);
            this.configurationsUpdater = new FilesUpdater(applicationModel, FilesUpdater.DeviceConfigurations,
                applicationModel.ConfigurationsUrl, PathSettings.DeviceConfigsDirectory);
            this.languagesUpdater = new FilesUpdater(applicationModel, FilesUpdater.Languages,
                applicationModel.LanguagesUrl, PathSettings.LanguagesDirectory);
            this.fieldTrialConfigurationsUpdater = new FilesUpdater(applicationModel, FilesUpdater.FieldTrialConfigurations,
                applicationModel.FieldTrialConfigurationsUrl, PathSettings.DeviceConfigsDirectory, applicationModel.FTName, applicationModel.FTPassword);
        }

        #endregion ApplicationUpdater initializing methods

        #region ApplicationUpdater public methods

        /// <summary>
        /// Thread method to check for new Galdetor versions.
        /// </summary>
        public void StartCheck()
        {
            // Joining blocks the caller until any running check or update ends, so at most one job
            // touches availableUpdaters at a time.
            if (null != jobThread && jobThread.IsAlive)
                jobThread.Join();
            jobThread = new Thread(RunCheck);    // start another update
            jobThread.Start();
        }

        /// <summary>
        /// Thread method to start the updater.
        /// </summary>
        public void StartUpdate()
        {
            if (null != jobThread && jobThread.IsAlive)
                jobThread.Join();
            jobThread = new Thread(RunUpdate);   // start another update
            jobThread.Start();
        }

        /// <summary>
        /// Kill the thread if its still active
        /// </summary>
        public void Cancel()
        {
            // Joining after the abort waits for the thread to unwind. Cancelled is raised even
            // when no job was running.
            if (jobThread != null && jobThread.IsAlive)
            {
                // I know know, don't get me started on the subject of abort...
                jobThread.Abort();
                jobThread.Join();
            }
            RaiseEvent(Cancelled, null);
        }

        #endregion

        #region ApplicationUpdater thread implementation

        /// <summary>
        /// Checks if a new Galdetor installer is available.
        /// </summary>
        /// <remarks>
        /// Raises UpdateAvailable or UpdateNotAvailable on the existing event. Make use you hook up before call this method.
        /// </remarks>
        private void RunCheck()
        {
            try
            {
                // The list is rebuilt on every check; RunUpdate acts on whatever the most recent
                // check left here.
                availableUpdaters.Clear();

                // An available installer excludes all content updates, and
                // DateLastUpdateCheckApplicationFiles then stays unchanged.
                if (installationUpdater.Check())
                {
                    availableUpdaters.Add(installationUpdater);
                }
                else
                {
                    if (configurationsUpdater.Check())
                        availableUpdaters.Add(configurationsUpdater);
                    if (languagesUpdater.Check())
                        availableUpdaters.Add(languagesUpdater);
                    // Field trial content is only checked for users at supervisor level or above.
                    if (UserLevel.SUPERVISOR <= applicationModel.UserLevel
                        && fieldTrialConfigurationsUpdater.Check())
                        availableUpdaters.Add(fieldTrialConfigurationsUpdater);

                    applicationModel.DateLastUpdateCheckApplicationFiles = DateTime.Today;
                }
                applicationModel.DateLastUpdateCheck = DateTime.Today;
                // Check dates are saved before any event is raised, and only when every Check
                // above returned; an exception skips the save.
                ApplicationExpert.Instance.SaveApplicationSettings(DataType.APPLICATION_SETTINGS);

                if (0 < availableUpdaters.Count)
                {
                    string updateMessage = string.Empty;

                    if (availableUpdaters.Contains(installationUpdater))
                    {
                        // there is a new installation available
                        updateMessage = string.Join(Environment.NewLine, new string[]
                            { 
                                languageDictionary.GetText(DICTIONARY_TAG.TEXT_UPDATE_APP_AVAILABLE),
                                languageDictionary.GetText(DICTIONARY_TAG.TEXT_UPDATE_INSTALL_QUESTION),
                                languageDictionary.GetText(DICTIONARY_TAG.TEXT_UPDATE_REQUIRES_ADMIN),
                            }
                        );
                    }
                    else
                    {
                        // there are updates for device configuratins and/or languages
                        updateMessage = string.Join(Environment.NewLine, new string[]
                            { 
                                languageDictionary.GetText(DICTIONARY_TAG.TEXT_UPDATE_CONFIG_AVAILABLE),
                                languageDictionary.GetText(DICTIONARY_TAG.TEXT_UPDATE_INSTALL_QUESTION)
                            }
                        );
                    }

                    RaiseEvent(UpdateAvailable, updateMessage);
                }
                else
                {
                    RaiseEvent(UpdateNotAvailable, null);
                }
            }
            catch (System.Net.WebException webExc)
            {
                // Check failures never raise Error. They end as UpdateNotAvailable with a message,
                // while a successful check with nothing new passes a null message.
                RaiseEvent(UpdateNotAvailable, languageDictionary.GetText(DICTIONARY_TAG.TEXT_REQUEST_UPDATE_FAILED) + Environment.NewLine + webExc.Message);
            }
            catch (ApplicationException appExc)
            {
                RaiseEvent(UpdateNotAvailable, appExc.Message);
            }
            catch (Exception exc)
            {
                RaiseEvent(UpdateNotAvailable, exc.Message);
            }
        }

        /// <summary>
        /// Downloads and installs the updates found by the last check.
        /// </summary>
        /// <remarks>
        /// Raises Downloading, StartingInstaller, UpdateFinished or Error. Make use you hook up before call this method.
        /// </remarks>
        private void RunUpdate()
        {
            try
            {
                // Relies on the list from the last RunCheck; with no prior check it is empty and
                // only UpdateFinished is raised.
                if (availableUpdaters.Contains(installationUpdater))
                {
                    RaiseEvent(Downloading, null);
                    installationUpdater.DownloadUpdate();

                    RaiseEvent(StartingInstaller, null);
                    // The installer path never raises UpdateFinished; StartingInstaller is its
                    // last event.
                    installationUpdater.Update();
                }
                else
                {
                    if (0 < availableUpdaters.Count)
                    {
                        RaiseEvent(Downloading, null);
                        foreach (ContentUpdater updater in availableUpdaters)
                        {
                            // Updaters run in check order; if one throws, the rest are skipped and
                            // the earlier ones stay applied.
                            updater.Update();
                        }
                    }
                    RaiseEvent(UpdateFinished, null);
                }
            }
            catch (System.Net.WebException webExc)
            {
                string exceptionMessage = webExc.Message;
                // The response URI is appended so the message shows which file failed.
                if (null != webExc.Response && null != webExc.Response.ResponseUri)
                    exceptionMessage += "\r\n" + webExc.Response.ResponseUri.AbsoluteUri;

                OnUpdateError(exceptionMessage);
            }
            catch (System.IO.IOException ioExc)
            {
                OnUpdateError(ioExc.Message);
            }
            catch (Exception exc)
            {
                OnUpdateError(exc.Message);
            }
        }

        /// <summary>
        /// Raises the Error event if an event handler is set.
        /// </summary>
        /// <param name="errorMessage"></param>
        private void OnUpdateError(string errorMessage)
        {
            // Without an Error subscriber, update failures go unreported.
            if (null != Error)
                RaiseEvent(Error, errorMessage);
        }

        /// <summary>
        /// Raises the given event. All event must native to the ApplicationUpdater.
        /// </summary>
        /// <param name="eventHandler"></param>
        private void RaiseEvent(ApplicationUpdaterEventHandler eventHandler, string eventMessage)
        {
            // Null when nobody is subscribed; the event is then dropped.
            if (null != eventHandler)
            {
                // getting ready to fire an event: let's prepare the eventArgs and maker sure that we chain reaction ends in the
                // main thread; the reaction SHOULD end, but the user might send us into another thread
                MessageEventArgs eventArgs = new MessageEventArgs(eventMessage);
                // BeginInvoke queues this same method on the synchronizing thread, where
                // InvokeRequired is false, so the handler runs there; the worker does not wait for
                // it.
                if (null != sync && sync.InvokeRequired)
                {
                    // let's postpone this to the main thread
                    sync.BeginInvoke(new RaiseEventDelegate(RaiseEvent), new object[] { eventHandler, eventMessage });
                }
                else
                {
                    // i'm the main thread, fire away!
                    eventHandler(this, eventArgs);
                }
            }
        }

        #endregion
    }
    #endregion
}
