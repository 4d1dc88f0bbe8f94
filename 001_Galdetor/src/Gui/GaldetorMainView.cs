/*
 * Builds the main window and routes the user's menu choices to GuiControl. After
 * InitializeComponent has made the controls, the constructor hands the window to GuiControl,
 * attaches the status-bar and error-state controls, and tries to make the chart. View items and
 * open-file items carry their ModelIdentifier in Tag, and each menu's DropDownOpening handler
 * enables its items from the model cache, the application model and the recording state at the
 * moment the menu opens. The recording state lives in sampling, samplingFileName and
 * samplingExtended: StartSampling and StopSampling change it and announce SAMPLING_SOURCE_EVENT,
 * while the restart and FILE_INFO events keep it current. Closing the window stops recording,
 * stores a normal window size and closes the data views.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Galdetor.Communication;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Gui.Component;
using Galdetor.Language;
using Galdetor.Model;
using Galdetor.Service;

namespace Galdetor.Gui
{
    /// <summary>
    /// The main window: the menu that reaches every job of the program, the error state of the
    /// boiler under the menu, the trend chart with its legend, and the connection state in the
    /// status bar.
    /// </summary>
    /// <remarks>
    /// The chart is a WPF control. No field of this window is of a WPF type, and the chart is made
    /// in CreateChart alone, so that where WPF cannot be loaded (Mono) the window opens without
    /// the chart; recording samples to a file works without it.
    /// </remarks>
    public class GaldetorMainView : Form, IPropertyListener
    {
        private GuiControl guiControl;
        private IModelCache modelCache;
        private PropertyService propertyService;
        private LanguageDictionary languageDictionary;
        private ApplicationModel applicationModel;

        private BoilerConnectionStatusBarControl boilerConnectionStatusBarControl;
        private BoilerErrorStateControl boilerErrorStateControl;

        /// <summary>
        /// The trend chart and the object that feeds it samples; both are made by CreateChart
        /// and stay null where the chart is not available.
        /// </summary>
        private object chartControl;
        private object samplesChart;

        /// <summary>
        /// True from a StartSampling that succeeded until StopSampling; both methods use it to
        /// ignore a second call.
        /// </summary>
        private bool sampling;
        /// <summary>
        /// The name given to StartSampling, which is null when the user chooses the file; a
        /// FILE_INFO event for samples replaces it during recording.
        /// </summary>
        private string samplingFileName;
        /// <summary>
        /// Kept only so a restart records again in the same format.
        /// </summary>
        private bool samplingExtended;

        private MenuStrip menuStrip;
        private ToolStripMenuItem fileMenu;
        private ToolStripMenuItem openSamplesMenuItem;
        private ToolStripMenuItem openDataFileMenu;
        private ToolStripMenuItem saveSamplesMenuItem;
        private ToolStripMenuItem exportSamplesMenuItem;
        private ToolStripMenuItem printWindowMenuItem;
        private ToolStripMenuItem exitMenuItem;
        private ToolStripMenuItem boilerMenu;
        private ToolStripMenuItem findBoilerMenuItem;
        private ToolStripMenuItem parametersMenuItem;
        private ToolStripMenuItem identificationMenuItem;
        private ToolStripMenuItem errorsMenuItem;
        private ToolStripMenuItem failuresMenuItem;
        private ToolStripMenuItem countersMenuItem;
        private ToolStripMenuItem eepromMenuItem;
        private ToolStripMenuItem readAllMenuItem;
        private ToolStripMenuItem resetDeviceMenuItem;
        private ToolStripMenuItem startRecordingMenuItem;
        private ToolStripMenuItem stopRecordingMenuItem;
        private ToolStripMenuItem settingsMenu;
        private ToolStripMenuItem communicationMenuItem;
        private ToolStripMenuItem loginMenuItem;
        private ToolStripMenuItem graphicsAndDirsMenuItem;
        private ToolStripMenuItem toolsMenu;
        private ToolStripMenuItem convertFilesMenuItem;
        private ToolStripMenuItem statusMenuItem;
        private ToolStripMenuItem closeViewsMenuItem;
        private ToolStripMenuItem helpMenu;
        private ToolStripMenuItem checkUpdatesMenuItem;
        private ToolStripMenuItem aboutMenuItem;

        private Panel errorPanel;
        private Panel chartAreaPanel;
        private Panel legendPanel;
        private Panel chartPanel;
        private Label chartNotAvailableLabel;
        private PictureBox loadingIcon;
        private PictureBox statusIcon;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel recordingStatusLabel;
        private ToolTip toolTip;

        public GaldetorMainView(GuiControl guiControl, IModelCache modelCache, PropertyService propertyService, LanguageDictionary languageDictionary)
        {
            this.guiControl = guiControl;
            this.modelCache = modelCache;
            this.propertyService = propertyService;
            this.languageDictionary = languageDictionary;
            // The cast assumes the APPLICATION model is an ApplicationModel; it has to be read
            // before InitializeComponent, which takes the window title from its name and version.
            this.applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);

            // InitializeComponent makes statusStrip and errorPanel, which the controls created
            // below are given.
            InitializeComponent();

            // The views, the cursor and the keys need the window before anything else is made.
            guiControl.SetTopLevelForm(this);

            boilerConnectionStatusBarControl = new BoilerConnectionStatusBarControl(this, statusStrip);
            boilerConnectionStatusBarControl.LateInitialize(languageDictionary, modelCache, propertyService);
            boilerErrorStateControl = new BoilerErrorStateControl(this, errorPanel, modelCache, propertyService);

            string chartFailure = null;
            // Any exception leaves the window running without a chart.
            try
            {
                CreateChart();
            }
            catch (Exception e)
            {
                // CreateChart may have set chartControl before failing at SamplesChart or at the
                // host, so both fields are cleared rather than leaving half a chart in place.
                chartControl = null;
                samplesChart = null;
                chartFailure = e.GetType().Name + ": " + e.Message;
            }
            if (chartControl == null)
            {
                // The log line carries the exception's type and message when there was one, for
                // example "chart not available (FileNotFoundException: ...)".
                Log("chart not available" + (chartFailure != null ? " (" + chartFailure + ")" : string.Empty));
                chartNotAvailableLabel.Visible = true;
            }

            // Events are hooked up only after everything is built, so no handler sees a half-made
            // window.
            applicationModel.RestartSamplingEvent += new EventHandler(applicationModel_RestartSamplingEvent);
            propertyService.RegisterPropertyListener(this, Property.FILE_INFO);

            this.Load += new EventHandler(GaldetorMainView_Load);
            this.Shown += new EventHandler(GaldetorMainView_Shown);
            this.FormClosing += new FormClosingEventHandler(GaldetorMainView_FormClosing);
        }

        #region Members used by GuiControl, StatusViewController and the chart

        /// <summary>
        /// The trend chart; null where the chart is not available.
        /// </summary>
        public TrendingChart.Chart ChartControl
        {
            // A null field casts to null, so callers must check the result before use.
            get { return (TrendingChart.Chart)chartControl; }
        }

        /// <summary>
        /// Shown over the chart while the boiler is read.
        /// </summary>
        public Control LoadingIcon
        {
            get { return loadingIcon; }
        }

        /// <summary>
        /// Shown for a gateway connection; a click shows the status of the gateway.
        /// </summary>
        public Control StatusIcon
        {
            get { return statusIcon; }
        }

        /// <summary>
        /// Starts recording the samples of the boiler into a file and the chart. Without a file
        /// name the user chooses the file; extended is true for the binary format.
        /// </summary>
        public void StartSampling(string fileName, bool extended)
        {
            // A call made while recording does nothing and keeps the current file.
            if (sampling)
            {
                return;
            }
            // The state changes and the event is sent only when GuiControl reports a start; on
            // false, nothing changes.
            if (guiControl.StartSampling(fileName))
            {
                sampling = true;
                samplingFileName = fileName;
                samplingExtended = extended;
                propertyService.NotifyPropertyListeners(Property.SAMPLING_SOURCE_EVENT, DataSource.ONLINE);
                // For example "Recording: trend.csv", or just "Recording" when the user chooses
                // the file.
                recordingStatusLabel.Text = "Recording" + (fileName != null ? ": " + System.IO.Path.GetFileName(fileName) : string.Empty);
            }
        }

        /// <summary>
        /// Stops recording; the file is closed.
        /// </summary>
        private void StopSampling()
        {
            // Lets closing and the Stop menu call this without checking first.
            if (!sampling)
            {
                return;
            }
            // samplingFileName and samplingExtended are left as they are, because the restart
            // handler passes them back in.
            guiControl.StopSampling();
            sampling = false;
            propertyService.NotifyPropertyListeners(Property.SAMPLING_SOURCE_EVENT, DataSource.OFFLINE);
            recordingStatusLabel.Text = string.Empty;
        }

        /// <summary>
        /// Gives the keys to the chart.
        /// </summary>
        public void SetChartFocus()
        {
            // Finds the host by the name CreateChart gives it, looking only among chartPanel's
            // direct children.
            Control[] chartHosts = chartPanel.Controls.Find("chartHost", false);
            // Without a chart there is no host, and nothing gets focus.
            if (chartControl != null && chartHosts.Length > 0)
            {
                chartHosts[0].Focus();
            }
        }

        #endregion

        /// <summary>
        /// Makes the trend chart (the WPF chart in a host control in chartPanel, kept in
        /// chartControl) and the SamplesChart that feeds it, with legendPanel for its legend.
        /// A method of its own, never inlined, so that a missing WPF fails here alone.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateChart()
        {
            // The first use of a WPF type; if WPF is missing, this line fails.
            TrendingChart.Chart chart = new TrendingChart.Chart();
            // SamplesChart and the controls it makes find the chart through ChartControl.
            chartControl = chart;
            samplesChart = new Galdetor.Gui.Chart.SamplesChart(legendPanel, guiControl, modelCache, propertyService);

            // ElementHost carries the WPF chart inside the Windows Forms panel; its name is the
            // one SetChartFocus searches for.
            System.Windows.Forms.Integration.ElementHost elementHost = new System.Windows.Forms.Integration.ElementHost();
            elementHost.Name = "chartHost";
            elementHost.Dock = DockStyle.Fill;
            elementHost.Child = chart;
            // Added last, so it lies under the loading icon.
            chartPanel.Controls.Add(elementHost);
        }

        /// <summary>
        /// Docked controls are laid out from the last one added to the first: menuStrip takes the
        /// top, statusStrip the bottom, errorPanel sits under the menu and chartAreaPanel fills the
        /// rest. In the same way, legendPanel, added after chartPanel, docks at the left before the
        /// chart fills the remaining space. chartPanel_Resize places the loading icon, which is not
        /// docked.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            toolTip = new ToolTip();

            // File
            openSamplesMenuItem = NewMenuItem("Open recording...", openSamplesMenuItem_Click);
            openSamplesMenuItem.ShortcutKeys = Keys.Control | Keys.O;
            openDataFileMenu = new ToolStripMenuItem("Open data file");
            openDataFileMenu.DropDownItems.AddRange(new ToolStripItem[] {
                NewOpenFileMenuItem(languageDictionary.GetText(DICTIONARY_TAG.TEXT_PARAMETERS), ModelIdentifier.PARAMETER),
                NewOpenFileMenuItem(languageDictionary.GetText(DICTIONARY_TAG.TEXT_IDENTIFICATION), ModelIdentifier.IDENTIFICATION),
                NewOpenFileMenuItem(languageDictionary.GetText(DICTIONARY_TAG.TEXT_ERRORS), ModelIdentifier.ERROR),
                NewOpenFileMenuItem(languageDictionary.GetText(DICTIONARY_TAG.TEXT_FAILURES), ModelIdentifier.FAILURE),
                NewOpenFileMenuItem("Counters", ModelIdentifier.COUNTER),
                NewOpenFileMenuItem("EEPROM", ModelIdentifier.EPROM) });
            saveSamplesMenuItem = NewMenuItem("Save recording...", saveSamplesMenuItem_Click);
            exportSamplesMenuItem = NewMenuItem("Export recording...", exportSamplesMenuItem_Click);
            printWindowMenuItem = NewMenuItem("Print window...", printWindowMenuItem_Click);
            printWindowMenuItem.ShortcutKeys = Keys.Control | Keys.P;
            exitMenuItem = NewMenuItem("Exit", exitMenuItem_Click);
            fileMenu = new ToolStripMenuItem("File");
            fileMenu.DropDownItems.AddRange(new ToolStripItem[] {
                openSamplesMenuItem,
                openDataFileMenu,
                saveSamplesMenuItem,
                exportSamplesMenuItem,
                new ToolStripSeparator(),
                printWindowMenuItem,
                new ToolStripSeparator(),
                exitMenuItem });
            fileMenu.DropDownOpening += new EventHandler(fileMenu_DropDownOpening);

            // Boiler
            findBoilerMenuItem = NewMenuItem("Find boiler", findBoilerMenuItem_Click);
            findBoilerMenuItem.ShortcutKeys = Keys.F2;
            parametersMenuItem = NewViewMenuItem(languageDictionary.GetText(DICTIONARY_TAG.TEXT_PARAMETERS), ModelIdentifier.PARAMETER);
            identificationMenuItem = NewViewMenuItem(languageDictionary.GetText(DICTIONARY_TAG.TEXT_IDENTIFICATION), ModelIdentifier.IDENTIFICATION);
            errorsMenuItem = NewViewMenuItem(languageDictionary.GetText(DICTIONARY_TAG.TEXT_ERRORS), ModelIdentifier.ERROR);
            failuresMenuItem = NewViewMenuItem(languageDictionary.GetText(DICTIONARY_TAG.TEXT_FAILURES), ModelIdentifier.FAILURE);
            countersMenuItem = NewViewMenuItem("Counters", ModelIdentifier.COUNTER);
            eepromMenuItem = NewViewMenuItem("EEPROM", ModelIdentifier.EPROM);
            readAllMenuItem = NewMenuItem("Read all", readAllMenuItem_Click);
            resetDeviceMenuItem = NewMenuItem("Reset device...", resetDeviceMenuItem_Click);
            startRecordingMenuItem = NewMenuItem("Start recording...", startRecordingMenuItem_Click);
            startRecordingMenuItem.ShortcutKeys = Keys.F9;
            stopRecordingMenuItem = NewMenuItem("Stop recording", stopRecordingMenuItem_Click);
            stopRecordingMenuItem.ShortcutKeys = Keys.F10;
            boilerMenu = new ToolStripMenuItem("Boiler");
            boilerMenu.DropDownItems.AddRange(new ToolStripItem[] {
                findBoilerMenuItem,
                new ToolStripSeparator(),
                parametersMenuItem,
                identificationMenuItem,
                errorsMenuItem,
                failuresMenuItem,
                countersMenuItem,
                eepromMenuItem,
                readAllMenuItem,
                new ToolStripSeparator(),
                resetDeviceMenuItem,
                new ToolStripSeparator(),
                startRecordingMenuItem,
                stopRecordingMenuItem });
            boilerMenu.DropDownOpening += new EventHandler(boilerMenu_DropDownOpening);

            // Settings
            communicationMenuItem = NewMenuItem("Communication...", communicationMenuItem_Click);
            loginMenuItem = NewMenuItem(languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_PASSWORD) + "...", loginMenuItem_Click);
            graphicsAndDirsMenuItem = NewMenuItem("Graphics and directories...", graphicsAndDirsMenuItem_Click);
            settingsMenu = new ToolStripMenuItem("Settings");
            settingsMenu.DropDownItems.AddRange(new ToolStripItem[] {
                communicationMenuItem,
                loginMenuItem,
                graphicsAndDirsMenuItem });

            // Tools
            convertFilesMenuItem = NewMenuItem("Convert files...", convertFilesMenuItem_Click);
            statusMenuItem = NewMenuItem(languageDictionary.GetText(DICTIONARY_TAG.TEXT_STATUS) + "...", statusIcon_Click);
            closeViewsMenuItem = NewMenuItem("Close all views", closeViewsMenuItem_Click);
            toolsMenu = new ToolStripMenuItem("Tools");
            toolsMenu.DropDownItems.AddRange(new ToolStripItem[] {
                convertFilesMenuItem,
                statusMenuItem,
                new ToolStripSeparator(),
                closeViewsMenuItem });
            toolsMenu.DropDownOpening += new EventHandler(toolsMenu_DropDownOpening);

            // Help
            checkUpdatesMenuItem = NewMenuItem("Check for updates...", checkUpdatesMenuItem_Click);
            aboutMenuItem = NewMenuItem("About...", aboutMenuItem_Click);
            helpMenu = new ToolStripMenuItem("Help");
            helpMenu.DropDownItems.AddRange(new ToolStripItem[] {
                checkUpdatesMenuItem,
                new ToolStripSeparator(),
                aboutMenuItem });

            menuStrip = new MenuStrip();
            menuStrip.Name = "menuStrip";
            menuStrip.Items.AddRange(new ToolStripItem[] { fileMenu, boilerMenu, settingsMenu, toolsMenu, helpMenu });

            // The error state of the boiler, and the gateway status icon at its right.
            errorPanel = new Panel();
            errorPanel.Name = "errorPanel";
            errorPanel.Dock = DockStyle.Top;
            errorPanel.Height = 26;
            statusIcon = new PictureBox();
            statusIcon.Name = "statusIcon";
            statusIcon.Dock = DockStyle.Right;
            statusIcon.Width = 26;
            statusIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            statusIcon.Image = new Bitmap(16, 16);
            statusIcon.BorderStyle = BorderStyle.FixedSingle;
            statusIcon.Cursor = Cursors.Hand;
            statusIcon.Visible = false;
            statusIcon.Click += new EventHandler(statusIcon_Click);
            toolTip.SetToolTip(statusIcon, languageDictionary.GetText(DICTIONARY_TAG.TEXT_STATUS));
            errorPanel.Controls.Add(statusIcon);

            // The chart area: the legend at the left, the chart filling the rest, the loading
            // icon over the chart.
            legendPanel = new Panel();
            legendPanel.Name = "legendPanel";
            legendPanel.Dock = DockStyle.Left;
            legendPanel.Width = 260;
            legendPanel.AutoScroll = true;
            chartPanel = new Panel();
            chartPanel.Name = "chartPanel";
            chartPanel.Dock = DockStyle.Fill;
            chartPanel.BorderStyle = BorderStyle.Fixed3D;
            chartNotAvailableLabel = new Label();
            chartNotAvailableLabel.Name = "chartNotAvailableLabel";
            chartNotAvailableLabel.Dock = DockStyle.Fill;
            chartNotAvailableLabel.TextAlign = ContentAlignment.MiddleCenter;
            chartNotAvailableLabel.ForeColor = SystemColors.GrayText;
            chartNotAvailableLabel.Text = "The chart is not available here. Recording samples to a file works without it.";
            chartNotAvailableLabel.Visible = false;
            loadingIcon = new PictureBox();
            loadingIcon.Name = "loadingIcon";
            loadingIcon.Size = new Size(48, 48);
            loadingIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            loadingIcon.Image = new Bitmap(32, 32);
            loadingIcon.Anchor = AnchorStyles.None;
            loadingIcon.Visible = false;
            chartPanel.Controls.Add(loadingIcon);
            chartPanel.Controls.Add(chartNotAvailableLabel);
            chartPanel.Resize += new EventHandler(chartPanel_Resize);
            chartAreaPanel = new Panel();
            chartAreaPanel.Dock = DockStyle.Fill;
            chartAreaPanel.Controls.Add(chartPanel);
            chartAreaPanel.Controls.Add(legendPanel);

            // The status bar; the connection state items are added by its control.
            statusStrip = new StatusStrip();
            statusStrip.Name = "statusStrip";
            recordingStatusLabel = new ToolStripStatusLabel();
            recordingStatusLabel.Name = "recordingStatusLabel";
            statusStrip.Items.Add(recordingStatusLabel);

            this.Controls.Add(chartAreaPanel);
            this.Controls.Add(errorPanel);
            this.Controls.Add(statusStrip);
            this.Controls.Add(menuStrip);
            this.MainMenuStrip = menuStrip;
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1000, 640);
            this.MinimumSize = new Size(640, 400);
            this.StartPosition = FormStartPosition.WindowsDefaultLocation;
            this.Text = applicationModel.ApplicationName + " " + applicationModel.ApplicationVersion;

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private static ToolStripMenuItem NewMenuItem(string text, EventHandler click)
        {
            return new ToolStripMenuItem(text, null, click);
        }

        /// <summary>
        /// viewMenuItem_Click and boilerMenu_DropDownOpening cast Tag back to ModelIdentifier, so
        /// every item they handle must come from here.
        /// </summary>
        private ToolStripMenuItem NewViewMenuItem(string text, ModelIdentifier modelIdentifier)
        {
            ToolStripMenuItem menuItem = new ToolStripMenuItem(text, null, new EventHandler(viewMenuItem_Click));
            menuItem.Tag = modelIdentifier;
            return menuItem;
        }

        /// <summary>
        /// "..." is appended to the text; openFileMenuItem_Click reads the model back from Tag.
        /// </summary>
        private ToolStripMenuItem NewOpenFileMenuItem(string text, ModelIdentifier modelIdentifier)
        {
            ToolStripMenuItem menuItem = new ToolStripMenuItem(text + "...", null, new EventHandler(openFileMenuItem_Click));
            menuItem.Tag = modelIdentifier;
            return menuItem;
        }

        private void Log(string message)
        {
            // With no logger, the message is dropped.
            if (ApplicationExpert.Instance.Logger != null)
            {
                ApplicationExpert.Instance.Logger.Warning("GaldetorMainView: " + message);
            }
        }

        /// <summary>
        /// True when the model can be read from the boiler found: its configuration has the model
        /// and the user's level gives access to it. EEPROM needs only a boiler.
        /// </summary>
        private bool CanRead(ModelIdentifier modelIdentifier)
        {
            // EEPROM checks only that a boiler has been found, not the user's access level.
            if (ModelIdentifier.EPROM.Equals(modelIdentifier))
            {
                return modelCache.BoilerIdentifier != null;
            }
            return GenericTabbedView.HasAccess(modelCache, modelIdentifier);
        }

        private bool HasSamples()
        {
            // Needs both a boiler and at least one sample data model in the cache.
            return modelCache.BoilerIdentifier != null && modelCache.GetDataModels(ModelIdentifier.SAMPLE).Length > 0;
        }

        #region Window events

        private void GaldetorMainView_Load(object sender, EventArgs e)
        {
            Size formSize = applicationModel.FormSize;
            // A stored size smaller than MinimumSize in either dimension, such as 0x0, is ignored,
            // and the window keeps its 1000x640 client size.
            if (formSize.Width >= MinimumSize.Width && formSize.Height >= MinimumSize.Height)
            {
                this.Size = formSize;
            }
        }

        /// <summary>
        /// Looks for the boiler once the window is up, unless the command line asks to record:
        /// that finds the boiler itself.
        /// </summary>
        private void GaldetorMainView_Shown(object sender, EventArgs e)
        {
            StartupHelper startupHelper = ApplicationExpert.Instance.StartupHelper;
            // A null StartupHelper counts as no command; either LogToFile or LogToBin skips the
            // check.
            if (startupHelper == null || !(startupHelper.HasCommand(StartupCommand.LogToFile) || startupHelper.HasCommand(StartupCommand.LogToBin)))
            {
                // Find boiler passes true here; startup passes false.
                guiControl.CheckConnection(false);
            }
        }

        private void GaldetorMainView_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Recording stops before the views close, so the file is closed first.
            StopSampling();
            // A maximized or minimized size is not stored, so the last normal size is kept.
            if (this.WindowState == FormWindowState.Normal)
            {
                applicationModel.FormSize = this.Size;
            }
            guiControl.ViewManager.CloseDataViews();
        }

        private void chartPanel_Resize(object sender, EventArgs e)
        {
            // Centres the icon: a 700x500 panel puts the 48x48 icon at (326, 226).
            loadingIcon.Location = new Point((chartPanel.ClientSize.Width - loadingIcon.Width) / 2, (chartPanel.ClientSize.Height - loadingIcon.Height) / 2);
        }

        /// <summary>
        /// A change of the sample time starts the recording again, into the same file.
        /// </summary>
        private void applicationModel_RestartSamplingEvent(object sender, EventArgs e)
        {
            if (sampling)
            {
                // StopSampling has to run first, because StartSampling returns at once while
                // sampling is true; the copies carry the file and format back in.
                string fileName = samplingFileName;
                bool extended = samplingExtended;
                StopSampling();
                // If this start fails, recording stays stopped.
                StartSampling(fileName, extended);
            }
        }

        public void OnPropertyEvent(Property property, object propertyArguments)
        {
            // Ignored when not recording, so a sample file opened for viewing does not change the
            // status text.
            if (property == Property.FILE_INFO && sampling)
            {
                FileInfo fileInfo = propertyArguments as FileInfo;
                // Only FILE_INFO for the SAMPLE model with a file name counts.
                if (fileInfo != null && fileInfo.FileType != null && ModelIdentifier.SAMPLE.Equals(fileInfo.FileType.ModelIdentifier) && fileInfo.FileName != null)
                {
                    samplingFileName = fileInfo.FileName;
                    recordingStatusLabel.Text = "Recording: " + System.IO.Path.GetFileName(fileInfo.FileName);
                }
            }
        }

        #endregion

        #region Menu events

        private void fileMenu_DropDownOpening(object sender, EventArgs e)
        {
            bool hasSamples = HasSamples();
            // A recording cannot be opened while samples are being recorded.
            openSamplesMenuItem.Enabled = !sampling;
            saveSamplesMenuItem.Enabled = hasSamples;
            exportSamplesMenuItem.Enabled = hasSamples;
        }

        private void boilerMenu_DropDownOpening(object sender, EventArgs e)
        {
            // These items are made by NewViewMenuItem, so each Tag is a ModelIdentifier.
            foreach (ToolStripMenuItem menuItem in new ToolStripMenuItem[] { parametersMenuItem, identificationMenuItem, errorsMenuItem, failuresMenuItem, countersMenuItem, eepromMenuItem })
            {
                menuItem.Enabled = CanRead((ModelIdentifier)menuItem.Tag);
            }
            // Shown according to the application setting, and enabled only once a boiler has been
            // found.
            readAllMenuItem.Visible = applicationModel.EnableReadAll;
            readAllMenuItem.Enabled = modelCache.BoilerIdentifier != null;
            // The controllers of the gateway and of the CAN adapter (protocol 6) reset a device.
            resetDeviceMenuItem.Enabled = modelCache.BoilerIdentifier != null
                && (CommunicationUtils.IsPortGateway(applicationModel.PortName) || modelCache.BoilerIdentifier.BoilerType.ProtocolNumber == ProtocolNumber.N6);
            // F9 and F10 can act without the menu being opened; StartSampling and StopSampling
            // guard themselves in that case.
            startRecordingMenuItem.Enabled = !sampling;
            stopRecordingMenuItem.Enabled = sampling;
        }

        private void toolsMenu_DropDownOpening(object sender, EventArgs e)
        {
            statusMenuItem.Enabled = CommunicationUtils.IsPortGateway(applicationModel.PortName);
            closeViewsMenuItem.Enabled = guiControl.ViewManager.HasViews;
        }

        private void openSamplesMenuItem_Click(object sender, EventArgs e)
        {
            // Enabled is refreshed only when the menu opens, so Ctrl+O can reach this handler with
            // a stale state; hence the check here.
            if (!sampling)
            {
                guiControl.ShowFileData(ModelIdentifier.SAMPLE, null);
            }
        }

        private void openFileMenuItem_Click(object sender, EventArgs e)
        {
            // Tag was set by NewOpenFileMenuItem.
            guiControl.ShowFileData((ModelIdentifier)((ToolStripItem)sender).Tag, null);
        }

        private void saveSamplesMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.SendBoilerData(ModelIdentifier.SAMPLE, DataSource.FILE);
        }

        private void exportSamplesMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.ExportFile(ModelIdentifier.SAMPLE);
        }

        private void printWindowMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.PrintView(this);
        }

        private void exitMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void findBoilerMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.CheckConnection(true);
        }

        /// <summary>
        /// Reads the model from the boiler and shows it in its view.
        /// </summary>
        private void viewMenuItem_Click(object sender, EventArgs e)
        {
            ModelIdentifier modelIdentifier = (ModelIdentifier)((ToolStripItem)sender).Tag;
            if (ModelIdentifier.EPROM.Equals(modelIdentifier))
            {
                // Gives the EEPROM model a range and device before the view asks for the data.
                EepromView.PrepareRange(modelCache.BoilerIdentifier);
            }
            guiControl.ShowView(ViewIdentifier.GetViewIdentifier(modelIdentifier.DataType));
        }

        private void readAllMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.ShowView(ViewIdentifier.READ_ALL_PROGRESS);
        }

        private void resetDeviceMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.ShowView(ViewIdentifier.RESET_DEVICE);
        }

        private void startRecordingMenuItem_Click(object sender, EventArgs e)
        {
            StartSampling(null, false);
        }

        private void stopRecordingMenuItem_Click(object sender, EventArgs e)
        {
            StopSampling();
        }

        private void communicationMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.ShowView(ViewIdentifier.COM);
        }

        private void loginMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.ShowView(ViewIdentifier.LOGIN);
        }

        private void graphicsAndDirsMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.ShowView(ViewIdentifier.GRAPH_AND_DIR);
        }

        private void convertFilesMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.ConvertFiles();
        }

        private void statusIcon_Click(object sender, EventArgs e)
        {
            // The Status item in the Tools menu uses this handler too.
            guiControl.StatusViewController.ShowStatusView();
        }

        private void closeViewsMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.ViewManager.CloseDataViews();
        }

        private void checkUpdatesMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.CheckUpdates(false);
        }

        private void aboutMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.ShowView(ViewIdentifier.ABOUT);
        }

        #endregion
    }
}
