/*
 * Rows are supplied from outside through SetRowControls, and the view keeps their reset buttons
 * and its title in step with two listeners. The FILE_INFO property tells it that counters came
 * from a file, and the APPLICATION model tells it about the user level and the device name. The
 * fileName field is the shared state between them: a counter file event sets it, and a read from
 * the boiler clears it. While it is set, every reset button is disabled and the file name appears
 * in the title. The menu items only hand the counter model to GuiControl, and Dispose removes both
 * listeners that the constructor registered.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Gui.Component;
using Galdetor.Language;
using Galdetor.Model;
using Galdetor.Service;

namespace Galdetor.Gui
{
    /// <summary>
    /// Shows the counters of the boiler, one row per counter with its value and a reset button.
    /// The buttons follow the user's level and are disabled for counters opened from a file.
    /// </summary>
    public class CountersView : DataView, IPropertyListener, IModelListener
    {
        private GuiControl guiControl;
        private IModelCache modelCache;
        private LanguageDictionary languageDictionary;
        private PropertyService propertyService;
        private string viewName;
        /// <summary>
        /// Null means the counters were read from the boiler. Otherwise it holds the path of the
        /// opened counter file, which is set in OnPropertyEvent and cleared by a read from the
        /// boiler.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Starts empty so that UpdateRowButtons and the model listener can run before any rows are
        /// set.
        /// </summary>
        private List<ActionRowControl> rowControls = new List<ActionRowControl>();

        private MenuStrip menuStrip;
        private ToolStripMenuItem countersMenu;
        private ToolStripMenuItem readMenuItem;
        private ToolStripMenuItem openMenuItem;
        private ToolStripMenuItem saveMenuItem;
        private ToolStripMenuItem exportMenuItem;
        private ToolStripMenuItem printMenuItem;
        private Label headerLabel;
        private TableLayoutPanel rowPanel;

        public CountersView(GuiControl guiControl, IModelCache modelCache, LanguageDictionary languageDictionary, PropertyService propertyService)
        {
            this.guiControl = guiControl;
            this.modelCache = modelCache;
            this.languageDictionary = languageDictionary;
            this.propertyService = propertyService;
            this.viewName = "Counters";

            InitializeComponent();

            // Paired with the unregistration in Dispose; without that, both services would keep
            // calling a disposed view.
            propertyService.RegisterPropertyListener(this, Property.FILE_INFO);
            modelCache.RegisterModelListener(this, ModelIdentifier.APPLICATION);
            guiControl.DisableLoadingIcon();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            readMenuItem = new ToolStripMenuItem("Read from boiler", null, new EventHandler(readMenuItem_Click));
            readMenuItem.ShortcutKeys = Keys.F5;
            openMenuItem = new ToolStripMenuItem("Open...", null, new EventHandler(openMenuItem_Click));
            saveMenuItem = new ToolStripMenuItem("Save...", null, new EventHandler(saveMenuItem_Click));
            exportMenuItem = new ToolStripMenuItem("Export...", null, new EventHandler(exportMenuItem_Click));
            printMenuItem = new ToolStripMenuItem("Print...", null, new EventHandler(printMenuItem_Click));
            countersMenu = new ToolStripMenuItem(viewName);
            countersMenu.DropDownItems.AddRange(new ToolStripItem[] { readMenuItem,
                                                                      new ToolStripSeparator(),
                                                                      openMenuItem,
                                                                      saveMenuItem,
                                                                      exportMenuItem,
                                                                      new ToolStripSeparator(),
                                                                      printMenuItem });
            menuStrip = new MenuStrip();
            menuStrip.Items.Add(countersMenu);

            headerLabel = new Label();
            headerLabel.Dock = DockStyle.Top;
            headerLabel.Height = 24;
            headerLabel.Padding = new Padding(4, 0, 4, 0);
            headerLabel.TextAlign = ContentAlignment.MiddleLeft;

            rowPanel = new TableLayoutPanel();
            rowPanel.Dock = DockStyle.Fill;
            rowPanel.ColumnCount = 1;
            rowPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100.0f));
            rowPanel.GrowStyle = TableLayoutPanelGrowStyle.AddRows;
            rowPanel.AutoScroll = true;

            this.Controls.Add(rowPanel);
            this.Controls.Add(headerLabel);
            this.Controls.Add(menuStrip);
            this.MainMenuStrip = menuStrip;
            this.ClientSize = new Size(520, 440);
            this.MinimumSize = new Size(360, 240);
            this.Text = viewName;

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Replaces the counter rows.
        /// </summary>
        public void SetRowControls(List<ActionRowControl> rowControls)
        {
            rowPanel.SuspendLayout();
            // The controls are copied first because disposing a child control removes it from
            // rowPanel.Controls, which would change the collection while it is being enumerated.
            foreach (Control control in new List<Control>(GetControls(rowPanel)))
            {
                control.Dispose();
            }
            rowPanel.Controls.Clear();
            // Null is treated as no rows: the header then shows the not-available text and
            // UpdateRowButtons has nothing to loop over.
            this.rowControls = rowControls ?? new List<ActionRowControl>();
            foreach (ActionRowControl rowControl in this.rowControls)
            {
                rowPanel.Controls.Add(rowControl);
            }
            rowPanel.ResumeLayout();
            // With 12 rows the header reads "Counters: 12"; with none it shows the dictionary's
            // not-available text.
            headerLabel.Text = this.rowControls.Count > 0 ? viewName + ": " + this.rowControls.Count : languageDictionary.GetText(DICTIONARY_TAG.TEXT_NOT_AVAILABLE);
            // New rows get the buttons for the present user level, and they are disabled if the
            // counters come from a file.
            UpdateRowButtons();
        }

        private static IEnumerable<Control> GetControls(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                yield return control;
            }
        }

        /// <summary>
        /// Both arguments are ignored; the view reads the cache it was given in its constructor.
        /// </summary>
        public override void SetControls(IModelCache modelCache, DeviceIdentifier currentDevice)
        {
            UpdateRowButtons();
            UpdateViewTitle();
        }

        /// <summary>
        /// Reset buttons follow the user's level; counters from a file cannot be reset.
        /// </summary>
        private void UpdateRowButtons()
        {
            ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
            foreach (ActionRowControl rowControl in rowControls)
            {
                rowControl.UpdateUserLevel(applicationModel.UserLevel);
                if (fileName != null)
                {
                    // The disable comes after the user-level update, so a counter file wins over
                    // whatever state UpdateUserLevel set.
                    rowControl.EnableActionButton(false);
                }
            }
        }

        private void UpdateViewTitle()
        {
            string currentDeviceName = ((ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION)).CurrentDeviceName;
            string title = viewName + " " + currentDeviceName;
            if (fileName != null)
            {
                // Only the file name without its directory is used, for example "Counters Boiler 1
                // - counters.xml".
                title += " - " + System.IO.Path.GetFileName(fileName);
            }
            this.Text = title;
        }

        public void OnPropertyEvent(Property property, object propertyArguments)
        {
            if (property == Property.FILE_INFO)
            {
                FileInfo fileInfo = propertyArguments as FileInfo;
                // File info for other model types is ignored, so opening a file for another view
                // leaves this one unchanged; a null FileType is skipped too.
                if (fileInfo != null && fileInfo.FileType != null && ModelIdentifier.COUNTER.Equals(fileInfo.FileType.ModelIdentifier))
                {
                    fileName = fileInfo.FileName;
                    UpdateRowButtons();
                    UpdateViewTitle();
                }
            }
        }

        public void OnModelChangeEvent(ModelIdentifier modelIdentifier)
        {
            // A change event can reach a view that is already disposed; such events are skipped.
            if (ModelIdentifier.APPLICATION.Equals(modelIdentifier) && !IsDisposed)
            {
                UpdateRowButtons();
            }
        }

        private void readMenuItem_Click(object sender, EventArgs e)
        {
            // Only the field is cleared here. The buttons and the title follow at the next
            // SetControls or application model change.
            fileName = null;
            guiControl.ShowView(ViewIdentifier.GetViewIdentifier(DataType.COUNTER));
        }

        private void openMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.ShowFileData(ModelIdentifier.COUNTER, null);
        }

        private void saveMenuItem_Click(object sender, EventArgs e)
        {
            // Saving and printing use the same call and differ only in the DataSource given.
            guiControl.SendBoilerData(ModelIdentifier.COUNTER, DataSource.FILE);
        }

        private void exportMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.ExportFile(ModelIdentifier.COUNTER);
        }

        private void printMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.SendBoilerData(ModelIdentifier.COUNTER, DataSource.PRINT);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Listeners are removed only on an explicit Dispose, not from the finalizer path.
                propertyService.UnregisterPropertyListener(this, Property.FILE_INFO);
                modelCache.UnregisterModelListener(this, ModelIdentifier.APPLICATION);
            }
            base.Dispose(disposing);
        }
    }
}
