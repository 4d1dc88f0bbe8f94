/*
 * Connects the Windows Forms user interface to the application control and the model cache. User
 * actions come in through the public methods, which read boiler data and show it, write models to
 * the boiler, a file or the printer, load and export files, run sampling and check the connection.
 * Reads and writes that go to the boiler finish later in the BoilerChanged, BoilerDataReceived and
 * BoilerError handlers, and discovery results and startup commands arrive through OnPropertyEvent.
 * Every operation starts a wait cursor keyed by data type and must end it on each path, whether it
 * succeeds, fails or is cancelled. HandleBoilerEvent is the single place that decides whether a
 * newly seen boiler replaces the cached one, and most of the flows pass through it.
 * SetTopLevelForm has to run before any method that casts or owns dialogs with the static
 * top-level form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using System.Windows.Forms;

using Galdetor.Communication;
using Galdetor.Configuration;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.IO;
using Galdetor.Language;
using Galdetor.Model;
using Galdetor.Print;
using Galdetor.Service;

namespace Galdetor.Gui
{
    /// <summary>
    /// Implements IPropertyListener so that OnPropertyEvent receives the properties registered in
    /// the constructor. The discovery calls in CheckConnection also take this object as an
    /// argument.
    /// </summary>
    public class GuiControl : IPropertyListener
    {
        /// <summary>
        /// Static, so every instance and the static TopLevelForm property share one main form. It
        /// stays null until SetTopLevelForm receives a GaldetorMainView, and every dialog owner and
        /// main-view cast in this class reads it.
        /// </summary>
        private static Form topLevelForm;
        private ApplicationControl applicationControl;
        private LanguageDictionary languageDictionary;
        /// <summary>
        /// Starts without a form and is replaced in SetTopLevelForm. Each WaitForItem call in this
        /// class is meant to be matched by a WaitForItemFinished call for the same data type.
        /// </summary>
        private CursorManager cursorManager = new CursorManager(null);
        public CursorManager CursorManager
        {
            get
            {
                return cursorManager;
            }
        }
        /// <summary>
        /// Owns the data views and shows user messages. It is built in the constructor with a
        /// reference back to this object.
        /// </summary>
        private ViewManager viewManager;
        public ViewManager ViewManager
        {
            get
            {
                return viewManager;
            }
        }
        public static Form TopLevelForm
        {
            get
            {
                return topLevelForm;
            }
        }
        private IModelCache modelCache;
        /// <summary>
        /// Built from the property service in the constructor and bound to the top-level control
        /// once SetTopLevelForm runs.
        /// </summary>
        private KeyEventManager keyEventManager;
        private PropertyService propertyService;
        /// <summary>
        /// Set to true only after a sample file has been loaded from disk. While it is true,
        /// ShowBoilerData shows cached data and does not read from the boiler. StartSampling
        /// discards the loaded sample and identification models and clears the flag.
        /// </summary>
        private bool sampleFileLoaded;
        private StatusViewController statusViewController;
        public StatusViewController StatusViewController
        {
            get
            {
                return statusViewController;
            }
        }

        /// <summary>
        /// Taken from the cache once, at construction, and used for the port name and the sample
        /// capacity. Several methods fetch the application model from the cache again instead of
        /// using this field.
        /// </summary>
        private ApplicationModel applicationModel;

        /// <summary>
        /// The controllers and the view manager are created before the event handlers are
        /// registered, so a handler never finds them unset. Once the constructor returns, the
        /// boiler events of the application control can arrive at any time.
        /// </summary>
        public GuiControl(ApplicationControl applicationControl, IModelCache modelCache, PropertyService propertyService, LanguageDictionary languageDictionary)
        {
            this.applicationControl = applicationControl;
            this.modelCache = modelCache;
            this.propertyService = propertyService;
            this.languageDictionary = languageDictionary;

            statusViewController = new StatusViewController(this.languageDictionary, this.modelCache, this.propertyService);
            viewManager = new ViewManager(this, ApplicationExpert.Instance.BoilerIdentifierBuilder, modelCache, languageDictionary, propertyService);
            keyEventManager = new KeyEventManager(this.propertyService);

            // The direct cast throws if the cache returns some other model type for APPLICATION.
            applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);

            // register events
            this.applicationControl.BoilerChanged += new BoilerEventHandler(applicationControl_BoilerChanged);
            this.applicationControl.BoilerDataReceived += new BoilerEventHandler(applicationControl_BoilerDataReceived);
            this.applicationControl.BoilerError += new BoilerEventHandler(applicationControl_BoilerError);
            applicationModel.UserLevelChanged += new EventHandler<PropertyChangedEventArgs<UserLevel>>(applicationModel_UserLevelChanged);
            // Both property subscriptions last until they are removed. STARTUP_TIMER_EVENT is
            // unregistered the first time it is delivered, so startup commands are handled only
            // once.
            propertyService.RegisterPropertyListener(this, Property.FILE_WRITTEN_TO_TEMP);
            propertyService.RegisterPropertyListener(this, Property.STARTUP_TIMER_EVENT);
        }

        private void applicationModel_UserLevelChanged(object sender, PropertyChangedEventArgs<UserLevel> e)
        {
        }

        /// <summary>
        /// Builds a bitmap the size of the view and copies what the screen shows at the view's
        /// location. The view therefore has to be visible and uncovered while this runs. The image
        /// is then wrapped in a print document and handed to the print dialog.
        /// </summary>
        public void PrintView(GaldetorMainView view)
        {
            PrintDocumentBuilder builder = new PrintDocumentBuilder(languageDictionary);

            Bitmap bitmap = new Bitmap(view.Width, view.Height);
            // Mono's DrawToBitmap leaves the child controls out, so the window is copied from the screen.
            Graphics.FromImage(bitmap).CopyFromScreen(view.Location, Point.Empty, view.Size);
            Graphics g = Graphics.FromImage(bitmap);
            // The builder turns the captured image into a print document. Print then shows the
            // dialog and prints only if the user confirms.
            PrintDocument document = builder.CreateImageDocument(bitmap);

            Print(document);
        }

        /// <summary>
        /// Sends one model to the destination given by dataSource: a file, the printer, or the
        /// boiler in the default branch. The wait cursor starts here. Each path ends it directly,
        /// except a boiler write that started successfully, whose cursor is ended by the
        /// BoilerDataReceived handler (SET_DATA) or the BoilerError handler.
        /// </summary>
        public void SendBoilerData(ModelIdentifier modelIdentifier, DataSource dataSource)
        {
            cursorManager.WaitForItem(modelIdentifier.DataType);
            // Reset and boiler-configuration-number writes run without the status view. Every
            // other destination and model shows it first.
            if (!modelIdentifier.Equals(ModelIdentifier.RESET_DEVICE) && !modelIdentifier.Equals(ModelIdentifier.BOILER_CONFIG_NR))
            {
                statusViewController.ShowStatusView();
            }
            switch (dataSource)
            {
                case DataSource.FILE:
                    // With no known boiler there is nothing to name the file after, so the method
                    // ends the cursor and returns without saving.
                    if (modelCache == null || modelCache.BoilerIdentifier == null)
                    {
                        cursorManager.WaitForItemFinished(modelIdentifier.DataType);
                        return;
                    }
                    FileType fileType = null;
                    IBoilerIdentifier boilerIdentifier = modelCache.BoilerIdentifier;
                    // A boiler with a configuration is saved in the model's readable file type.
                    // One without a configuration is saved in the binary variant.
                    if (boilerIdentifier.HasConfiguration)
                    {
                        fileType = FileType.GetFileType(modelIdentifier);
                    }
                    else
                    {
                        fileType = FileType.GetBinFileType(modelIdentifier);
                    }
                    // The default name is the boiler's data file name, then an underscore, the
                    // eight-digit date, another underscore, four digits for the hour and minute, a
                    // dot and the extension. The quoted underscore in the format string is written
                    // literally.
                    string defaultFileName = boilerIdentifier.GetBoilerDataFileName() + DateTime.Now.ToString("_yyyyMMdd'_'HHmm") + "." + fileType.Extension;
                    // Returns null when the user cancels. In that case nothing is saved, but the
                    // cursor is still ended below.
                    FileInfo fileInfo = SelectSaveFileName(fileType.Extension, fileType.Filter, defaultFileName);
                    if (fileInfo != null)
                    {
                        //  UPDATE IDENTIFICATION
                        if (!modelIdentifier.Equals(ModelIdentifier.SAMPLE) 
                            && boilerIdentifier.BoilerType.ProtocolNumber != ProtocolNumber.N6)
                        {
                            applicationControl.UpdateIdentification();
                        }

                        try
                        {
                            // Only IOException is caught here. It is reported as a failed save
                            // together with the system's message.
                            applicationControl.SaveFileData(modelIdentifier, fileInfo.FileName);
                        }
                        catch (System.IO.IOException e)
                        {
                            viewManager.ShowMessage(UserMessage.SAVE_FAILED, e.Message);
                        }
                    }
                    cursorManager.WaitForItemFinished(modelIdentifier.DataType);
                    break;
                case DataSource.PRINT:
                    // Print data is compiled from the model. If it is not valid, no print dialog
                    // appears and only the cursor is ended.
                    DataPrint printData = applicationControl.CompilatePrintData(modelIdentifier);
                    if (printData.IsValid())
                    {
                        PrintDocumentBuilder builder = new PrintDocumentBuilder(languageDictionary);
                        this.Print(builder.CreateDocument(printData));
                    }
                    cursorManager.WaitForItemFinished(modelIdentifier.DataType);
                    break;
                default:
                    // The default branch writes the model to the boiler and needs a known boiler,
                    // just as the file branch does.
                    if (modelCache == null || modelCache.BoilerIdentifier == null)
                    {
                        cursorManager.WaitForItemFinished(modelIdentifier.DataType);
                        return;
                    }
                    try
                    {
                        DataType dataType = modelIdentifier.DataType;
                        // On protocol N4, writing errors or failures first shows an information
                        // text about resetting them and ends the cursor. The write itself still
                        // runs through the switch below.
                        if (modelCache.BoilerIdentifier.BoilerType.ProtocolNumber == ProtocolNumber.N4)
                        {
                            if (dataType == DataType.ERROR || dataType == DataType.FAILURE)
                            {
                                string textDeleteErrorsFailuresConfirmation = languageDictionary.GetText(DICTIONARY_TAG.TEXT_RESET_ERRORS_AND_FAILURES);
                                this.ViewManager.ShowMessage(UserMessage.INFORMATION, textDeleteErrorsFailuresConfirmation);
                                this.cursorManager.WaitForItemFinished(modelIdentifier.DataType);
                            }
                        }

                        // Only the data types listed here can be written. STATUS, SAMPLING and any
                        // other type raise an ArgumentException, which the catch below turns into
                        // a communication-failed message.
                        switch (dataType)
                        {
                            case DataType.PARAMETER:
                            case DataType.MAXIMUM_SETTINGS:
                            case DataType.ERROR:
                            case DataType.FAILURE:
                            case DataType.INSTALLER:
                            case DataType.IO_SETTINGS:
                            case DataType.CASCADE:
                            case DataType.BOILERSTACK:
                            case DataType.CURVE:
                            case DataType.COM_SETTINGS:
                            // The kinds of this program's own models that its views write.
                            case DataType.COUNTER:
                            case DataType.EEPROM:
                            case DataType.DF_DU:
                            case DataType.BOILER_CONFIG_NR:
                            case DataType.SERVICE_CODE:
                            case DataType.AUTO_DETECT:
                            case DataType.RESET_DEVICE:
                                // The status view is aborted before the write is handed to the
                                // application control.
                                statusViewController.AbortStatusView();
                                // A false result means the write could not be started, so the
                                // message and the cursor end happen here. A true result leaves
                                // both to the boiler event handlers.
                                if (!applicationControl.SetBoilerData(modelIdentifier))
                                {
                                    this.viewManager.ShowMessage(UserMessage.COMMUNICATION_FAILED, null, modelIdentifier);
                                    cursorManager.WaitForItemFinished(modelIdentifier.DataType);
                                }                                
                                break;
                            case DataType.STATUS:
                            case DataType.SAMPLING:
                            default:
                                throw new System.ArgumentException("SetBoilerData(), illegal Model Identifier:" + modelIdentifier.Name);
                        }
                    }
                    catch
                    {
                        // The catch takes every exception, including the ArgumentException for
                        // data types that cannot be written. It ends the cursor and reports a
                        // communication failure.
                        cursorManager.WaitForItemFinished(modelIdentifier.DataType);
                        viewManager.ShowMessage(UserMessage.COMMUNICATION_FAILED, null, modelIdentifier);
                    }
                    break;

            }
        }

        /* called by user action */
        private void ShowBoilerData(ModelIdentifier modelIdentifier)
        {
            cursorManager.WaitForItem(modelIdentifier.DataType);
            bool isWaiting = false;
            if (!sampleFileLoaded)
            {
                bool quickRead = true;
                isWaiting = applicationControl.GetBoilerDataAsync(modelIdentifier, quickRead, UserAction.SHOW_DATA);
            }
            if (!isWaiting)
            {
                ShowDataView(modelIdentifier);
                this.cursorManager.WaitForItemFinished(modelIdentifier.DataType);
            }
        }

        // called by user action
        public bool ShowFileData(ModelIdentifier modelIdentifier, FileInfo fileInfo)
        {
            ((GaldetorMainView)topLevelForm).StatusIcon.Visible = false;
            // Loads the file, asking for a name when fileInfo is null. The status icon is hidden
            // first and the chart gets focus at the end, whether or not the load succeeds.
            bool success = LoadFileData(modelIdentifier, fileInfo);
            if (success)
            {
                // A boiler without a configuration gets a warning that names the configuration
                // file that was expected. Its data view is still shown.
                if (!modelCache.BoilerIdentifier.HasConfiguration)
                {
                    string message = string.Format("{0} '{1}'", languageDictionary.GetText(DICTIONARY_TAG.TEXT_CONFIG_FILE_NOT_FOUND), modelCache.BoilerIdentifier.GetBoilerConfigurationFileName());
                    viewManager.ShowMessage(UserMessage.CONFIGURATION_FAILURE, message);
                }

                Form form = ShowDataView(modelIdentifier);
                // ShowDataView returns null for SAMPLE and EVENTS. A listening data view gets
                // FILE_INFO directly, while sample and event files instead broadcast
                // SAMPLING_SOURCE_EVENT with the FILE source.
                if (form is IPropertyListener)
                {
                    propertyService.NotifyPropertyListener(form as IPropertyListener, Property.FILE_INFO);
                }
                else if (modelIdentifier == ModelIdentifier.SAMPLE || modelIdentifier == ModelIdentifier.EVENTS)
                {
                    propertyService.NotifyPropertyListeners(Property.SAMPLING_SOURCE_EVENT, DataSource.FILE);
                }
            }
            ((GaldetorMainView)topLevelForm).SetChartFocus();
            return success;
        }

        /* internal in GuiControl */
        private Form ShowDataView(ModelIdentifier modelIdentifier)
        {
            Form form = null;
            if (modelIdentifier != ModelIdentifier.SAMPLE && modelIdentifier != ModelIdentifier.EVENTS)
            {
                ApplicationModel applicationModel = modelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;
                form = viewManager.GetDataView(modelIdentifier, applicationModel.CurrentDevice);
                if (form != null)
                {
                    if (!form.Visible)
                    {
                        if (!statusViewController.IsAborted)
                        {
                            form.Show(TopLevelForm);
                            statusViewController.CloseStatusView();
                        }
                    }
                    else if (!viewManager.AwaitingDialogResult)
                    {
                        form.Select();
                    }
                }
            }
            return form;
        }

        /// <summary>
        /// Views backed by a model go through ShowBoilerData and then show the status view. Other
        /// views are shown only when they exist and are hidden, so a view that is already open is
        /// left as it is.
        /// </summary>
        public void ShowView(ViewIdentifier viewIdentifier)
        {
            if (viewIdentifier is ModelViewIdentifier)
            {
                ShowBoilerData(((ModelViewIdentifier)viewIdentifier).ModelIdentifier);
                statusViewController.ShowStatusView();
            }
            else
            {
                Form form = viewManager.GetView(viewIdentifier);
                if (form != null && !form.Visible)
                {
                    // System settings open as a modal dialog. The additional-info view opens 200
                    // pixels right of and 100 pixels below the main form's location. Every other
                    // view opens modeless, owned by the top-level form.
                    switch (viewIdentifier.DataType)
                    {
                        case DataType.SYSTEM_SETTINGS:
                            form.ShowDialog(TopLevelForm);
                            break;
                        case DataType.ADDITIONAL_INFO:
                            form.Location = new Point(topLevelForm.Location.X + 200, topLevelForm.Location.Y + 100);
                            form.Show(TopLevelForm);
                            break;
                        default:
                            form.Show(TopLevelForm);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new updater view on each call. In quiet mode the view is not shown before the
        /// check runs.
        /// </summary>
        public void CheckUpdates(bool quiet)
        {
            ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
            ApplicationUpdaterView view = new ApplicationUpdaterView(this.languageDictionary, applicationModel, topLevelForm);
            if (!quiet)
            {
                view.Show();
            }
            view.CheckUpdates(quiet);
        }

        /// <summary>
        /// Starts the discovery cursor, which is ended in OnPropertyEvent when the DISCOVER_BOILER
        /// or FORCE_DISCOVER_BOILER result arrives. The status icon is shown only for gateway ports
        /// that are not of the 05V1 kind.
        /// </summary>
        public void CheckConnection(bool userAction)
        {
            cursorManager.WaitForItem(DataType.DISCOVER_BOILER);

            GaldetorMainView mainView = topLevelForm as GaldetorMainView;
            if (mainView != null)
            {
                if (CommunicationUtils.IsPortGateway(applicationModel.PortName) && !CommunicationUtils.IsPortGateway05V1(applicationModel.PortName))
                    mainView.StatusIcon.Visible = true;
                else
                    mainView.StatusIcon.Visible = false;
            }
            // A user-started check forces discovery. Any open views are closed first, but only
            // after the user confirms. If the user refuses, no discovery starts. An automatic
            // check runs the plain discovery.
            if (userAction)
            {
                bool confirmed = true;
                if (this.ViewManager.HasViews)
                {
                    confirmed = applicationControl.ConfirmToCloseWindowsWhileForcingDiscoveryBoiler();
                    if (confirmed)
                    {
                        this.ViewManager.CloseDataViews();
                    }
                }
                if (confirmed)
                {
                    applicationControl.ForceDiscoverBoiler(this, UserAction.SHOW_DATA);
                }
            }
            else
            {
                applicationControl.DiscoverBoiler(this, UserAction.SHOW_DATA);
            }
        }

        /// <summary>
        /// Passes the discovered identifier through HandleBoilerEvent with the MEMORY source and
        /// reports the outcome to the user. The discovery cursor is ended at the end after every
        /// outcome, including exceptions.
        /// </summary>
        private void CheckConnectionResult(Property property, IBoilerIdentifier currentBoilerIdentifier)
        {
            try
            {
                BoilerEvent boilerEvent = HandleBoilerEvent(currentBoilerIdentifier, DataSource.MEMORY);
                switch (boilerEvent)
                {
                    case BoilerEvent.FOUND_BOILERTYPE_IDENTICAL:
                    case BoilerEvent.CHANGE_BOILERTYPE:
                    case BoilerEvent.FOUND_NEW:
                        string boilerName = null;
                        IBoilerIdentifier boilerIdentifier = modelCache.BoilerIdentifier;
                        // A boiler with a configuration is reported by its name. Otherwise the
                        // message has the unknown-boiler text, a line break, the
                        // save-but-not-display text, a blank line, and the boiler type's
                        // description.
                        if (boilerIdentifier.HasConfiguration)
                        {
                            boilerName = boilerIdentifier.BoilerName;
                        }
                        else
                        {
                            boilerName = languageDictionary.GetText(DICTIONARY_TAG.TEXT_UNKNOWN_BOILER) + "\n" +
                                languageDictionary.GetText(DICTIONARY_TAG.TEXT_SAVE_BUT_NO_DISPLAY) + "\n\n" +
                                currentBoilerIdentifier.BoilerType.Description;
                        }
                        viewManager.ShowMessage(UserMessage.BOILER_FOUND, boilerName);
                        break;
                    // If the user declines to switch boilers, the boiler controller is disposed.
                    case BoilerEvent.USER_DECLINED:
                        applicationControl.DisposeBoilerController();
                        break;
                    // NONE also comes back after HandleBoilerEvent has shown a configuration
                    // failure. Either way, a busy port is reported with its connection string, and
                    // otherwise the message says no boiler was found.
                    case BoilerEvent.NONE:
                        ApplicationModel communicationApplicationModel = modelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;

                        string connectionString = communicationApplicationModel.BoilerConnectionString;
                        if (applicationControl.IsPortBusy(connectionString))
                        {
                            viewManager.ShowMessage(UserMessage.PORT_BUSY, connectionString);
                        }
                        else
                        {
                            viewManager.ShowMessage(UserMessage.NO_BOILER_FOUND);
                        }
                        break;
                    case BoilerEvent.NO_IDENTIFICATION:
                        // Same check as for NONE: a busy port is reported first, and otherwise the
                        // message says no boiler was found.
                        string connectionStringNoIdentification = ((ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION)).BoilerConnectionString;
                        if (applicationControl.IsPortBusy(connectionStringNoIdentification))
                        {
                            viewManager.ShowMessage(UserMessage.PORT_BUSY, connectionStringNoIdentification);
                        }
                        else
                        {
                            viewManager.ShowMessage(UserMessage.NO_BOILER_FOUND);
                        }
                        break;
                }
            }
            catch (ConfigurationException e)
            {
                // Configuration errors show their own message. Any other exception is reported as
                // a communication failure.
                viewManager.ShowMessage(UserMessage.CONFIGURATION_FAILURE, e.Message);
            }
            catch
            {
                viewManager.ShowMessage(UserMessage.COMMUNICATION_FAILED);
            }
            cursorManager.WaitForItemFinished(DataType.DISCOVER_BOILER);
        }

        public void SetTopLevelForm(Form newTopLevelForm)
        {
            // Only a GaldetorMainView becomes the top-level form; the cursor manager is rebuilt for
            // it and the key events are bound to it.
            if (newTopLevelForm is GaldetorMainView)
            {
                topLevelForm = newTopLevelForm;
                cursorManager = new CursorManager(newTopLevelForm);
                keyEventManager.SetTopLevelControl(topLevelForm);
            }
        }

        /// <summary>
        /// Shows the print dialog with the extended layout, page-range selection and a help button,
        /// owned by the top-level form. The document prints only on OK, and any print exception is
        /// shown in a warning box instead of propagating.
        /// </summary>
        private void Print(PrintDocument printDocument)
        {
            //Show print options
            PrintDialog printDlg = new PrintDialog();
            printDlg.UseEXDialog = true;
            printDlg.AllowSomePages = true;
            printDlg.ShowHelp = true;
            printDlg.Document = printDocument; 

            DialogResult result = printDlg.ShowDialog(TopLevelForm);
            if (result == DialogResult.OK)
            {
                try
                {
                    printDocument.Print();
                }
                catch (Exception e)
                {
                    MessageBox.Show(TopLevelForm, e.Message, "Print Document Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// When a file name is given, it is wrapped and returned with no dialog. Otherwise a save
        /// dialog asks for one, using the boiler's data file name as the default. A boiler without
        /// a configuration is offered only the binary sample type. If the dialog is cancelled, a
        /// FileInfo is built from the sample file type instead of returning null.
        /// </summary>
        private FileInfo CheckSaveSampleFile(string fileName, IBoilerIdentifier boilerIdentifier)
        {
            FileInfo fileInfo = null;
            if (fileName == null)
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.AddExtension = true;
                dialog.DefaultExt = FileType.CompressedSampleFileType.Extension;

                dialog.FileName = boilerIdentifier.GetBoilerDataFileName();
                // With a configuration, both the compressed and the plain sample types are
                // offered, and compressed is the default extension.
                string filter = FileType.CompressedSampleFileType.Filter + "|" + FileType.SampleFileType.Filter;
                if (!boilerIdentifier.HasConfiguration)
                {
                    filter = FileType.BinSampleFileType.Filter;
                    dialog.DefaultExt = FileType.BinSampleFileType.Extension;
                    dialog.FileName = boilerIdentifier.GetBoilerDataFileName();
                }
                dialog.Filter = filter;

                if (DialogResult.OK == dialog.ShowDialog(TopLevelForm))
                {
                    fileInfo = new FileInfo(dialog.FileName);
                }
                else
                {
                    fileInfo = new FileInfo(FileType.SampleFileType);
                }
            }
            else
            {
                fileInfo = new FileInfo(fileName);
            }
            return fileInfo;
        }

        /// <summary>
        /// Hides and disables the main view's loading icon. This requires the top-level form to be
        /// a GaldetorMainView.
        /// </summary>
        public void DisableLoadingIcon()
        {
            GaldetorMainView mainView = topLevelForm as GaldetorMainView;
            mainView.LoadingIcon.Enabled = false;
            mainView.LoadingIcon.Visible = false;
        }

        /// <summary>
        /// Returns true only when the application control reports that sampling started. The boiler
        /// is identified synchronously and checked by HandleBoilerEvent before any file is chosen.
        /// Sampling starts only for an identical, new or changed boiler that the user accepted.
        /// </summary>
        public bool StartSampling(string fileName)
        {
            GaldetorMainView mainView = topLevelForm as GaldetorMainView;
            // The status icon follows the same gateway-port rule as in CheckConnection.
            if (CommunicationUtils.IsPortGateway(applicationModel.PortName) && !CommunicationUtils.IsPortGateway05V1(applicationModel.PortName))
                mainView.StatusIcon.Visible = true;
            else
                mainView.StatusIcon.Visible = false;

            cursorManager.WaitForItem(DataType.SAMPLING);
            bool result = false;
            // A sample loaded from disk would mix with live data. Its sample and identification
            // models are therefore removed and the flag is cleared before the boiler is
            // identified.
            if (sampleFileLoaded)
            {
                modelCache.RemoveDataModels(ModelIdentifier.SAMPLE);
                modelCache.RemoveDataModels(ModelIdentifier.IDENTIFICATION);
                sampleFileLoaded = false;
            }
            try
            {
                statusViewController.AbortStatusView();
                IBoilerIdentifier boilerIdentifier = applicationControl.DetermineBoilerIdentifierSynchrone();
                BoilerEvent boilerEvent = HandleBoilerEvent(boilerIdentifier, DataSource.MEMORY);
                switch (boilerEvent)
                {
                    case BoilerEvent.FOUND_BOILERTYPE_IDENTICAL:
                    case BoilerEvent.CHANGE_BOILERTYPE:
                    case BoilerEvent.FOUND_NEW:
                        // Uses the given file name, or asks the user for one, before the models
                        // are prepared.
                        FileInfo fileInfo = CheckSaveSampleFile(fileName, boilerIdentifier);

                        // A missing identification model is requested asynchronously with the
                        // SAMPLE action. Sampling does not wait for it, and the BoilerDataReceived
                        // handler ignores that action.
                        if (modelCache.GetDataModel(ModelIdentifier.IDENTIFICATION, boilerIdentifier.GetDefaultDevice(ModelIdentifier.IDENTIFICATION)) == null)
                        {
                            bool quickRead = true;
                            applicationControl.GetBoilerDataAsync(ModelIdentifier.IDENTIFICATION, quickRead, UserAction.SAMPLE);
                        }
                        // The log file is laid out from the sample models in the cache, which the
                        // first sample would make; without them no file is started. So they are
                        // made here, empty, as the cache makes them: one per device that has a
                        // sample configuration, else one for the default device.
                        if (modelCache.GetDataModels(ModelIdentifier.SAMPLE).Length == 0)
                        {
                            foreach (DeviceIdentifier device in boilerIdentifier.ConnectedDevices)
                            {
                                if (modelCache.GetConfigurationModel(ModelIdentifier.SAMPLE, device) != null)
                                {
                                    ((ModelCache)modelCache).ChangeModel(new SampleModel(device, applicationModel.SampleDataCapacity));
                                }
                            }
                            if (modelCache.GetDataModels(ModelIdentifier.SAMPLE).Length == 0)
                            {
                                ((ModelCache)modelCache).ChangeModel(new SampleModel(boilerIdentifier.GetDefaultDevice(ModelIdentifier.SAMPLE), applicationModel.SampleDataCapacity));
                            }
                        }

                        // If the application control does not start sampling, the result stays
                        // false and the sample models made above remain in the cache.
                        if (applicationControl.StartSampling(fileInfo))
                        {
                            sampleFileLoaded = false;
                            result = true;
                        }
                        break;
                    // Covers NONE, USER_DECLINED and NO_IDENTIFICATION: the controller is disposed
                    // and the result stays false.
                    default:
                        applicationControl.DisposeBoilerController();
                        break;
                }
            }
            catch
            {
                viewManager.ShowMessage(UserMessage.COMMUNICATION_FAILED);
                result = false;
            }
            cursorManager.WaitForItemFinished(DataType.SAMPLING);
            return result;
        }

        public void StopSampling()
        {
            applicationControl.StopSampling();
        }

        /// <summary>
        /// Builds the default Excel file name from the boiler's data file name with the same date
        /// and time suffix as in SendBoilerData. A boiler identifier must be known.
        /// </summary>
        public void ExportFile(ModelIdentifier modelIdentifier)
        {
            string defaultFileName = modelCache.BoilerIdentifier.GetBoilerDataFileName() + DateTime.Now.ToString("_yyyyMMdd'_'HHmm") + "."
                + FileType.ExcelFileType.Extension;
            ExportFile(modelIdentifier, defaultFileName);
        }

        /// <summary>
        /// Sample data goes to a separate export view that receives the default name. Other models
        /// are exported from the current device's data collection model after the user picks a
        /// file, and cancelling skips the export and the cursor.
        /// </summary>
        public void ExportFile(ModelIdentifier modelIdentifier, string defaultFileName)
        {
            if (ModelIdentifier.SAMPLE.Equals(modelIdentifier))
            {
                SampleExportView exportFileView = new SampleExportView(applicationControl, modelCache, languageDictionary,
                    defaultFileName);
                exportFileView.Show(topLevelForm);
            }
            else
            {
                FileInfo fileInfo = SelectSaveFileName(FileType.ExcelFileType.Extension, FileType.ExcelFileType.Filter, defaultFileName);
                if (fileInfo != null)
                {
                    cursorManager.WaitForItem(modelIdentifier.DataType);
                    try
                    {
                        ApplicationModel applicationModel = modelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;
                        applicationControl.ExportDataFile(modelCache.GetDataCollectionModel(modelIdentifier, applicationModel.CurrentDevice), languageDictionary, fileInfo.FileName);
                    }
                    finally
                    {
                        // A failed export goes on to the program's error message; the wait cursor ends either way.
                        cursorManager.WaitForItemFinished(modelIdentifier.DataType);
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user pick several existing files of any binary data type or the sample type and
        /// opens a conversion view for the chosen paths.
        /// </summary>
        public void ConvertFiles()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.Multiselect = true;

            // The filter is built from both lists, and the trailing separators are then cut off.
            // For example, binary types a and b with sample type s give "Convertable files (*.a,
            // *.b, *.s)|*.a;*.b;*.s".
            string fileTypes = "Convertable files (";
            string extensions = "";
            foreach (var fileType in FileType.BinaryDataFileTypes)
            {
                fileTypes = fileTypes + "*." + fileType.Extension + ", ";
                extensions = extensions + "*." + fileType.Extension + ";";
            }
            fileTypes = fileTypes + "*." + FileType.SampleFileType.Extension + ", ";
            extensions = extensions + "*." + FileType.SampleFileType.Extension + ";";
            fileTypes = fileTypes.Remove(fileTypes.LastIndexOf(", "), 2);
            extensions = extensions.Remove(extensions.LastIndexOf(";"));
            openFileDialog.Filter = fileTypes + ")|" + extensions;

            // The open dialog here is shown without an owner form. The conversion view, however,
            // is owned by the top-level form.
            if (openFileDialog.ShowDialog().Equals(DialogResult.OK))
            {
                ConvertFilesView cfv = new ConvertFilesView(this.languageDictionary, openFileDialog.FileNames);
                cfv.Show(topLevelForm);
            }
        }

        /// <summary>
        /// Returns true when the file was read and loaded. It returns false when the user cancels,
        /// the file is invalid, the boiler check ends in USER_DECLINED or NONE, or an exception is
        /// caught. A null fileInfo opens a selection dialog first, and the wait cursor for the
        /// model's data type is always ended in the finally block.
        /// </summary>
        private bool LoadFileData(ModelIdentifier modelIdentifier, FileInfo fileInfo)
        {
            bool result = true;

            if (fileInfo == null)
            {
                fileInfo = SelectOpenFileName(modelIdentifier);
            }

            if (fileInfo != null)
            {
                cursorManager.WaitForItem(modelIdentifier.DataType);

                try
                {
                    // An events file points to a sample file. That sample file is loaded through a
                    // recursive call, and the events model is stored only if that load succeeds.
                    if (fileInfo.FileType == FileType.EventsFileType)
                    {
                        EventsModel eventsModel = applicationControl.ReadEventsFile(fileInfo);
                        FileInfo sampleFileInfo = new FileInfo(eventsModel.FilePath);
                        if (LoadFileData(ModelIdentifier.SAMPLE, sampleFileInfo))
                        {
                            ((ModelCache)modelCache).ChangeModel(eventsModel);
                        }
                    }
                    else
                    {
                        string name = System.IO.Path.GetFileNameWithoutExtension(fileInfo.FileName);
                        // For a plain sample file not already named "-modified", a sibling file
                        // with that suffix is preferred. For example, logs\run.e becomes
                        // logs\run-modified.e. If the sibling exists it is loaded. Otherwise the
                        // file is converted when the converter says it needs it, and the result is
                        // written to that sibling name and loaded. The original file is never
                        // overwritten.
                        if (fileInfo.FileType == Data.FileType.SampleFileType && !name.EndsWith("-modified"))
                        {
                            string directoryName = System.IO.Path.GetDirectoryName(fileInfo.FileName);
                            string extension = System.IO.Path.GetExtension(fileInfo.FileName);
                            string modifiedFileName = string.Format("{0}-modified{1}", System.IO.Path.Combine(directoryName, name), extension);

                            if (System.IO.File.Exists(modifiedFileName))
                            {
                                fileInfo = new FileInfo(fileInfo.FileType, modifiedFileName, fileInfo.Loaded);
                            }
                            else
                            {
                                Assembly assembly = Assembly.GetExecutingAssembly();
                                AssemblyName assemblyName = assembly.GetName();
                        
                                // The converter is given the executing assembly's name and
                                // version.
                                var converter = new Galdetor.RENDALIXConnect.RENDALIXConnectInternalDataFileConverter(assemblyName.Name, assemblyName.Version.ToString());

                                var dataFileRootElement = RENDALIXConnect.RENDALIXConnectInternalDataFileConverter.ReadDataFile(fileInfo);
                                if (converter.needsConverting(dataFileRootElement))
                                {
                                    dataFileRootElement = converter.convert(dataFileRootElement);
                                    RENDALIXConnect.RENDALIXConnectInternalDataFileConverter.WriteXmlDataRoot(dataFileRootElement, modifiedFileName);
                                    fileInfo = new FileInfo(fileInfo.FileType, modifiedFileName, fileInfo.Loaded);
                                }
                            }
                        }

                        DataFile dataFile = applicationControl.ReadDataFile(modelIdentifier, fileInfo);

                        // Only a valid file replaces anything. An invalid file shows a message,
                        // returns false, and leaves the cached models of this kind as they were.
                        if (dataFile.IsValid())
                        {
                            // Existing models of this kind are removed before the new data is
                            // loaded, so old and new data never mix.
                            modelCache.RemoveDataModels(modelIdentifier);

                            if (modelIdentifier.Equals(ModelIdentifier.SAMPLE))
                            {
                                sampleFileLoaded = true;
                            }

                            // EPROM files are loaded directly, with no check of the boiler they
                            // belong to.
                            if (modelIdentifier.Equals(ModelIdentifier.EPROM))
                            {
                                applicationControl.LoadDataFile(dataFile);
                                propertyService.NotifyPropertyListeners(Property.FILE_INFO, new FileInfo(dataFile.FileType, fileInfo.FileName, true));
                            }
                            else
                            {
                                // Configurations stored in the file are applied before the boiler
                                // in the file is checked against the current one.
                                if (!dataFile.RawConfigurations.Empty)
                                {
                                    applicationControl.SetConfigurations(dataFile.RawConfigurations);
                                }

                                // The FILE source keeps HandleBoilerEvent from selecting a boiler
                                // controller. On a change of boiler type the live controller is
                                // disposed instead.
                                BoilerEvent boilerEvent = HandleBoilerEvent(dataFile.BoilerIdentifier, DataSource.FILE);
                                if (boilerEvent.Equals(BoilerEvent.CHANGE_BOILERTYPE))
                                {
                                    applicationControl.DisposeBoilerController();
                                }
                                // A declined switch or a NONE result, which includes a
                                // configuration failure, leaves the file unloaded and makes the
                                // method return false.
                                if (!boilerEvent.Equals(BoilerEvent.USER_DECLINED) && !boilerEvent.Equals(BoilerEvent.NONE))
                                {
                                    applicationControl.LoadDataFile(dataFile);
                                    propertyService.NotifyPropertyListeners(Property.FILE_INFO, new FileInfo(dataFile.FileType, fileInfo.FileName, true));
                                }
                                else
                                {
                                    result = false;
                                }
                            }
                        }
                        else
                        {
                            viewManager.ShowMessage(UserMessage.INVALID_FILE, null, modelIdentifier);
                            result = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A configuration error shows its own message. Every other exception is
                    // reported as an invalid file for this model.
                    if (e is ConfigurationException)
                    {
                        viewManager.ShowMessage(UserMessage.CONFIGURATION_FAILURE, e.Message, modelIdentifier);
                    }
                    else
                    {
                        viewManager.ShowMessage(UserMessage.INVALID_FILE, null, modelIdentifier);
                    }
                    result = false;
                }
                finally
                {
                    cursorManager.WaitForItemFinished(modelIdentifier.DataType);
                }
            }
            else
            {
                // user cancels fileselect
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Compares the cached boiler identifier with the new one and acts on the result. A type
        /// change asks the user first, and a refusal returns USER_DECLINED at once. A type change
        /// or new boiler closes the data views and clears the cache, logging any error, then
        /// installs the new identifier; for the MEMORY source it also selects a boiler controller.
        /// A ConfigurationException returns NONE after its message and a cursor reset. Other
        /// failures show an unknown-configuration message with the boiler's name.
        /// </summary>
        private BoilerEvent HandleBoilerEvent(IBoilerIdentifier boilerIdentifier, DataSource dataSource)
        {
            BoilerEvent boilerEvent = DataTypeHelper.DetermineBoilerEvent(modelCache.BoilerIdentifier, boilerIdentifier);
            bool result = true;
            try
            {
                switch (boilerEvent)
                {
                    case BoilerEvent.CHANGE_BOILERTYPE:
                        DialogResult dialogResult = MessageBox.Show(TopLevelForm, languageDictionary.GetText(DICTIONARY_TAG.TEXT_SWITCH_BOILER),
                            "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                        if (dialogResult == DialogResult.Yes)
                        {
                            try
                            {
                                // Closing the views and clearing the cache are wrapped separately.
                                // A failure there is only logged, and the identifier change still
                                // goes ahead.
                                viewManager.CloseDataViews();
                                ((ModelCache)modelCache).ClearCache();
                            }
                            catch (Exception e)
                            {
                                ApplicationExpert.Instance.Logger.Error(e.Message);
                            }
                            result = applicationControl.ChangeBoilerIdentifier(boilerIdentifier);
                            // Only a live boiler, with the MEMORY source, gets a controller
                            // selected. File loads change the identifier only.
                            if (result && dataSource == DataSource.MEMORY)
                            {
                                applicationControl.SelectBoilerController(boilerIdentifier);
                            }
                        }
                        else
                        {
                            return BoilerEvent.USER_DECLINED;
                        }
                        break;
                    case BoilerEvent.FOUND_NEW:
                        try
                        {
                            viewManager.CloseDataViews();
                            ((ModelCache)modelCache).ClearCache();
                        }
                        catch (Exception e)
                        {
                            ApplicationExpert.Instance.Logger.Error(e.Message);
                        }
                        result = applicationControl.ChangeBoilerIdentifier(boilerIdentifier);
                        if (result && dataSource == DataSource.MEMORY)
                        {
                            applicationControl.SelectBoilerController(boilerIdentifier);
                        }
                        break;
                    case BoilerEvent.NO_IDENTIFICATION:
                        result = applicationControl.ChangeBoilerIdentifier(boilerIdentifier);
                        result = true;
                        break;
                    default:
                        // Identical boilers and NONE only update the cached identifier, and only
                        // when the new one is not null and differs from the cached one.
                        if (boilerIdentifier != null && !boilerIdentifier.Equals(modelCache.BoilerIdentifier))
                        {
                            ((ModelCache)modelCache).ChangeBoilerIdentifier(boilerIdentifier);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                if (e is ConfigurationException)
                {
                    viewManager.ShowMessage(UserMessage.CONFIGURATION_FAILURE, e.Message);
                    cursorManager.Reset();
                    boilerEvent = BoilerEvent.NONE;
                }
                else
                {
                    result = false;
                }
            }

            if (!result)
            {
                // The message is the unknown-configuration text and the boiler name, inside
                // parentheses. It reads boilerIdentifier.BoilerName.
                string message = "(" + languageDictionary.GetText(DICTIONARY_TAG.TEXT_UNKNOWN_CONFIG_FOR) + " " + boilerIdentifier.BoilerName + ")";
                viewManager.ShowMessage(UserMessage.CONFIGURATION_FAILURE, message);
            }
            return boilerEvent;
        }

        /// <summary>
        /// Returns the picked file, or null on cancel. For SAMPLE the filter lists the compressed,
        /// plain and events extensions, and both filter entries use the same three patterns.
        /// </summary>
        private FileInfo SelectOpenFileName(ModelIdentifier modelIdentifier)
        {
            OpenFileDialog dialog = new OpenFileDialog();

            string filter = FileType.GetFileType(modelIdentifier).Filter;

            if (ModelIdentifier.SAMPLE.Equals(modelIdentifier))
            {
                filter = string.Format("Galdetor log files (*.{0}, *.{1}, *.{2})|*.{0};*.{1};*.{2}|All files (*.*)|*.{0};*.{1};*.{2}", 
                    FileType.CompressedSampleFileType.Extension, 
                    FileType.SampleFileType.Extension, 
                    FileType.EventsFileType.Extension);
            }
                
            dialog.Filter = filter;
            if (dialog.ShowDialog(TopLevelForm) == DialogResult.OK)
            {
                return new FileInfo(dialog.FileName);
            }
            return null;
        }

        /// <summary>
        /// Opens a save dialog with the given filter and default name. It returns the chosen file,
        /// or null when the user cancels.
        /// </summary>
        private FileInfo SelectSaveFileName(string extension, string filter, string defaultFileName)
        {
            if (filter != null || filter != string.Empty)
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = filter;
                dialog.FileName = defaultFileName;
                if (dialog.ShowDialog(TopLevelForm) == DialogResult.OK)
                {
                    return new FileInfo(dialog.FileName);
                }
            }
            return null;
        }

        /// <summary>
        /// Shows nothing for failed SAVE_DATA actions, and otherwise maps the exception type to a
        /// message. Errors of any other type during sampling are not shown. The cursor is always
        /// ended, for the model's data type or, when no model is given, for discovery.
        /// </summary>
        private void applicationControl_BoilerError(object sender, BoilerEventArgs boilerEventArgs)
        {
            if (!boilerEventArgs.UserAction.Equals(UserAction.SAVE_DATA))
            {
                Exception e = boilerEventArgs.Result as Exception;
                if (e is BoilerInLockoutException)
                {
                    viewManager.ShowMessage(UserMessage.BOILER_IN_LOCKOUT, languageDictionary.GetText(DICTIONARY_TAG.TEXT_BOILER_IN_LOCKOUT), boilerEventArgs.ModelIdentifier);
                }
                else if (e is ConfigurationException)
                {
                    viewManager.ShowMessage(UserMessage.CONFIGURATION_FAILURE, e.Message);
                }
                else if (e is CommandNotAcknowledgedException)
                {
                    viewManager.ShowMessage(UserMessage.BOILER_RESPONSE_NAK);
                }
                else if (e is WifiException)
                {
                    string customMessage = (e as WifiException).Message;
                    viewManager.ShowMessage(UserMessage.WIFI_CONNECTION_LOST, customMessage, boilerEventArgs.ModelIdentifier);
                }
                else
                {
                    if (!ModelIdentifier.SAMPLE.Equals(boilerEventArgs.ModelIdentifier))
                    {
                        string customMessage = null;

                        if (e != null && !String.IsNullOrEmpty(e.Message))
                        {
                            customMessage = e.Message;
                        }
                        viewManager.ShowMessage(UserMessage.COMMUNICATION_FAILED, customMessage, boilerEventArgs.ModelIdentifier);
                    }
                }
            }
            if (boilerEventArgs.ModelIdentifier == null)
            {
                cursorManager.WaitForItemFinished(DataType.DISCOVER_BOILER);
            }
            else
            {
                cursorManager.WaitForItemFinished(boilerEventArgs.ModelIdentifier.DataType);
            }
        }

        /// <summary>
        /// A SHOW_DATA read opens the data view and ends its cursor. A SET_DATA write shows the
        /// view again, except for command-like models such as auto-detect, configuration number,
        /// DF/DU, service code and reset, which have no data to display. Any other action, such as
        /// SAMPLE, is ignored here.
        /// </summary>
        private void applicationControl_BoilerDataReceived(object sender, BoilerEventArgs boilerEventArgs)
        {
            if (boilerEventArgs.UserAction.Equals(UserAction.SHOW_DATA))
            {
                ShowDataView(boilerEventArgs.ModelIdentifier);
                cursorManager.WaitForItemFinished(boilerEventArgs.ModelIdentifier.DataType);
            }
            else if (boilerEventArgs.UserAction.Equals(UserAction.SET_DATA))
            {
                if (!boilerEventArgs.ModelIdentifier.Equals(ModelIdentifier.AUTO_DETECT)
                    && !boilerEventArgs.ModelIdentifier.Equals(ModelIdentifier.BOILER_CONFIG_NR)
                    && !boilerEventArgs.ModelIdentifier.Equals(ModelIdentifier.DF_DU)
                    && !boilerEventArgs.ModelIdentifier.Equals(ModelIdentifier.SERVICE_CODE)
                    && !boilerEventArgs.ModelIdentifier.Equals(ModelIdentifier.RESET_DEVICE))
                {
                    ShowDataView(boilerEventArgs.ModelIdentifier);
                }
                cursorManager.WaitForItemFinished(boilerEventArgs.ModelIdentifier.DataType);
            }
        }

        /// <summary>
        /// The identifier in the event result is checked with the MEMORY source. For CONNECT
        /// actions nothing more happens. Otherwise an accepted change or new boiler repeats the
        /// model request as a full read with the same action, while NONE and a declined switch
        /// reset the cursor.
        /// </summary>
        private void applicationControl_BoilerChanged(object sender, BoilerEventArgs boilerEventArgs)
        {
            BoilerEvent boilerEvent = HandleBoilerEvent(boilerEventArgs.Result as IBoilerIdentifier, DataSource.MEMORY);
            if (!UserAction.CONNECT.Equals(boilerEventArgs.UserAction))
            {
                bool isWaiting = false;
                if (boilerEvent.Equals(BoilerEvent.USER_DECLINED))
                {
                    cursorManager.WaitForItemFinished(boilerEventArgs.ModelIdentifier.DataType);
                }
                else if (!boilerEvent.Equals(BoilerEvent.NONE))
                {
                    isWaiting = true;
                }
                if (isWaiting)
                {
                    applicationControl.GetBoilerDataAsync(boilerEventArgs.ModelIdentifier, false, boilerEventArgs.UserAction);
                }
                else
                {
                    cursorManager.Reset(); 
                }
            }
        }

        /// <summary>
        /// Dispatches the registered properties and the discovery results.
        /// </summary>
        public void OnPropertyEvent(Property property, object propertyArguments)
        {
            switch (property)
            {
                case Property.DISCOVER_BOILER:
                case Property.FORCE_DISCOVER_BOILER:
                    {
                        // The discovery cursor is ended before the result is handled, and
                        // CheckConnectionResult ends it once more when it finishes.
                        cursorManager.WaitForItemFinished(DataType.DISCOVER_BOILER);
                        CheckConnectionResult(property, propertyArguments as IBoilerIdentifier);
                    }
                    break;
                case Property.STARTUP_TIMER_EVENT:
                    propertyService.UnregisterPropertyListener(this, Property.STARTUP_TIMER_EVENT);
                    StartupHelper startup = propertyArguments as StartupHelper;
                    ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
                    // The quiet update check runs at startup only when there are no commands or an
                    // open-file command, and only if the last check of either kind happened before
                    // today.
                    if (!startup.HasCommands() || startup.HasCommand(StartupCommand.OpenFile))
                    {
                        if (applicationModel.DateLastUpdateCheck.Date < System.DateTime.Today
                            || applicationModel.DateLastUpdateCheckApplicationFiles.Date < System.DateTime.Today)
                        {
                            CheckUpdates(true);
                        }
                    }

                    if (startup.HasCommand(StartupCommand.OpenFile))
                    {
                        string fileName = startup.GetCommandValue(StartupCommand.OpenFile) as string;
                        // The file type is found from the name. A name with no known type gives an
                        // invalid-file message without a model.
                        FileType fileType = FileType.GetFileType(fileName);
                        if (fileType != null)
                        {
                            FileInfo fileInfo = new FileInfo(fileName);
                            ShowFileData(fileType.ModelIdentifier, fileInfo);
                        }
                        else
                        {
                            viewManager.ShowMessage(UserMessage.INVALID_FILE, null, null);
                        }
                    }
                    else if (startup.HasCommand(StartupCommand.LogToFile) || startup.HasCommand(StartupCommand.LogToBin))
                    {
                        // For the log commands the boiler is identified synchronously. If none
                        // answers, a modal waiting view owned by the main form waits for one, and
                        // cancelling it skips sampling.
                        IBoilerIdentifier boilerIdentifier = applicationControl.DetermineBoilerIdentifierSynchrone();
                        if (boilerIdentifier == null)
                        {
                            WaitingForBoilerView view = new WaitingForBoilerView(applicationControl, languageDictionary);
                            topLevelForm.AddOwnedForm(view);
                            DialogResult result = view.ShowDialog();
                            if (result.Equals(DialogResult.OK))
                            {
                                boilerIdentifier = view.BoilerIdentifier;
                            }
                        }

                        if (boilerIdentifier != null)
                        {
                            string fileName = startup.GetCommandValue(StartupCommand.LogToFile) as string;
                            string extension = FileType.CompressedSampleFileType.Extension;
                            bool extended = false;

                            // A boiler without configuration is always sampled in the extended
                            // binary format, even when only the compressed command was given; the
                            // file name comes from the extended command value, else from the
                            // compressed one.
                            if (!boilerIdentifier.HasConfiguration || startup.HasCommand(StartupCommand.LogToBin))
                            {
                                fileName = startup.GetCommandValue(StartupCommand.LogToBin) as string ?? fileName;
                                extension = FileType.BinSampleFileType.Extension;
                                extended = true;
                            }

                            // The extension comparison ignores case. A name with a different
                            // extension has it replaced; for example, log.txt with extension e
                            // becomes log.e.
                            if (!fileName.ToUpper().EndsWith(extension.ToUpper()))
                            {
                                fileName = System.IO.Path.ChangeExtension(fileName, extension);
                            }
                            ((GaldetorMainView)topLevelForm).StartSampling(fileName, extended);
                        }
                    }
                    break;
                // Offers a folder for files that could only be written to the temporary folder. If
                // moving them fails, the handler calls itself with the same list, so the folder
                // dialog comes back until the move succeeds or the user cancels, which leaves the
                // files where they are.
                case Property.FILE_WRITTEN_TO_TEMP:
                    List<string> resultFileList = propertyArguments as List<string>;
                    if (resultFileList != null)
                    {
                        FolderBrowserDialog dialog = new FolderBrowserDialog();
                        dialog.Description = languageDictionary.GetText( DICTIONARY_TAG.TEXT_DATA_IN_TEMP);
                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            string directory = dialog.SelectedPath;
                            if (!applicationControl.MoveFiles(resultFileList, directory))
                            {
                                // ERROR: data lost because file could not been saved to desired directory.
                                OnPropertyEvent(Property.FILE_WRITTEN_TO_TEMP, propertyArguments);
                            }
                        }
                    }
                    break;
            }
        }
    }
}
