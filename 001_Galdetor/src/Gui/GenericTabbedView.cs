using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Language;
using Galdetor.Model;
using Galdetor.Service;

namespace Galdetor.Gui
{
    /// <summary>
    /// Base of the views that show a model on tab pages (parameters, identification, errors,
    /// failures): a menu strip, a header line and a tab control. It gives the common menu items
    /// read, open, save, export and print, which subclasses place in their own menus, and keeps
    /// the name of the file the data was opened from (Property.FILE_INFO).
    /// </summary>
    public class GenericTabbedView : DataView, IPropertyListener
    {
        /// <summary>
        /// The device selection shared by all tabbed views.
        /// </summary>
        private static readonly DeviceSelection deviceSelection = new DeviceSelection();

        protected GuiControl guiControl;
        protected LanguageDictionary languageDictionary;
        protected PropertyService propertyService;
        /// <summary>
        /// Title of the view, without file or device name.
        /// </summary>
        protected string viewName;
        /// <summary>
        /// The file the shown data was opened from; null for data read from the boiler.
        /// </summary>
        protected string fileName;

        protected TabControl tabControl;
        protected Label headerLabel;
        protected MenuStrip menuStrip;

        protected ToolStripMenuItem readMenuItem;
        protected ToolStripMenuItem openMenuItem;
        protected ToolStripMenuItem saveMenuItem;
        protected ToolStripMenuItem exportMenuItem;
        protected ToolStripMenuItem printMenuItem;

        private ModelIdentifier modelIdentifier;
        private IModelCache viewModelCache;
        private ToolStripComboBox deviceComboBox;

        public static DeviceSelection DeviceSelection
        {
            get { return deviceSelection; }
        }

        protected GenericTabbedView()
        {
        }

        public GenericTabbedView(ModelIdentifier modelIdentifier, GuiControl guiControl,
            LanguageDictionary languageDictionary, PropertyService propertyService,
            string viewName, IModelCache modelCache)
        {
            this.modelIdentifier = modelIdentifier;
            this.guiControl = guiControl;
            this.languageDictionary = languageDictionary;
            this.propertyService = propertyService;
            this.viewName = viewName;
            this.viewModelCache = modelCache;

            InitializeComponent();

            propertyService.RegisterPropertyListener(this, Property.FILE_INFO);
            deviceSelection.Add(deviceComboBox, modelCache, languageDictionary);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            tabControl = new TabControl();
            tabControl.Name = "tabControl";
            tabControl.Dock = DockStyle.Fill;

            headerLabel = new Label();
            headerLabel.Name = "headerLabel";
            headerLabel.Dock = DockStyle.Top;
            headerLabel.Height = 24;
            headerLabel.Padding = new Padding(4, 0, 4, 0);
            headerLabel.TextAlign = ContentAlignment.MiddleLeft;
            headerLabel.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_NOT_AVAILABLE);

            menuStrip = new MenuStrip();
            menuStrip.Name = "menuStrip";
            menuStrip.Dock = DockStyle.Top;

            deviceComboBox = new ToolStripComboBox();
            deviceComboBox.Name = "deviceComboBox";
            deviceComboBox.Alignment = ToolStripItemAlignment.Right;
            deviceComboBox.Visible = false;
            menuStrip.Items.Add(deviceComboBox);

            // Docked controls are laid out from the last added, so the menu comes first, then
            // the header, and the tabs fill the rest.
            this.Controls.Add(tabControl);
            this.Controls.Add(headerLabel);
            this.Controls.Add(menuStrip);
            this.MainMenuStrip = menuStrip;
            this.ClientSize = new Size(560, 520);
            this.MinimumSize = new Size(360, 240);
            this.Text = viewName;

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Makes the read, open, save, export and print items; the subclass puts them in its
        /// menus.
        /// </summary>
        protected void InitializeCommonMenuItems()
        {
            readMenuItem = new ToolStripMenuItem("Read from boiler");
            readMenuItem.Name = "readMenuItem";
            readMenuItem.Click += new EventHandler(readMenuItem_Click);

            openMenuItem = new ToolStripMenuItem("Open...");
            openMenuItem.Name = "openMenuItem";
            openMenuItem.ShortcutKeys = Keys.Control | Keys.O;
            openMenuItem.Click += new EventHandler(openMenuItem_Click);

            saveMenuItem = new ToolStripMenuItem("Save...");
            saveMenuItem.Name = "saveMenuItem";
            saveMenuItem.ShortcutKeys = Keys.Control | Keys.S;
            saveMenuItem.Click += new EventHandler(saveMenuItem_Click);

            exportMenuItem = new ToolStripMenuItem("Export...");
            exportMenuItem.Name = "exportMenuItem";
            exportMenuItem.Click += new EventHandler(exportMenuItem_Click);

            printMenuItem = new ToolStripMenuItem("Print...");
            printMenuItem.Name = "printMenuItem";
            printMenuItem.ShortcutKeys = Keys.Control | Keys.P;
            printMenuItem.Click += new EventHandler(printMenuItem_Click);
        }

        protected void AddTabPage(TabPage tabPage)
        {
            tabControl.TabPages.Add(tabPage);
        }

        /// <summary>
        /// Shows the item only when a boiler is known whose configuration has the model and the
        /// user's level gives access to it.
        /// </summary>
        protected void SetAccessibility(ToolStripMenuItem menuItem, ModelIdentifier modelIdentifier, ModelCache modelCache)
        {
            menuItem.Visible = HasAccess(modelCache, modelIdentifier);
        }

        /// <summary>
        /// True when the boiler in the cache has a configuration of the model for its default
        /// device and the user's level gives access to it.
        /// </summary>
        public static bool HasAccess(IModelCache modelCache, ModelIdentifier modelIdentifier)
        {
            if (modelCache == null || modelCache.BoilerIdentifier == null)
            {
                return false;
            }
            ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
            DeviceIdentifier device = modelCache.BoilerIdentifier.GetDefaultDevice(modelIdentifier);
            ConfigurationModel configurationModel = modelCache.GetConfigurationModel(modelIdentifier, device);
            return configurationModel != null && configurationModel.HasAccess(applicationModel.UserLevel);
        }

        /// <summary>
        /// Replaces the tab pages; without pages the header says there is no data.
        /// </summary>
        public virtual void SetTabPages(List<TabPage> tabPages)
        {
            this.SuspendLayout();
            for (int i = tabControl.TabPages.Count - 1; i > -1; i--)
            {
                tabControl.TabPages[i].Dispose();
            }
            tabControl.TabPages.Clear();

            if (tabPages != null)
            {
                foreach (TabPage tabPage in tabPages)
                {
                    AddTabPage(tabPage);
                }
            }
            headerLabel.Visible = true;
            headerLabel.Text = tabControl.TabPages.Count > 0 ? viewName : languageDictionary.GetText(DICTIONARY_TAG.TEXT_NOT_AVAILABLE);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public override void SetControls(IModelCache modelCache, DeviceIdentifier currentDevice)
        {
            IModelCache cache = modelCache ?? viewModelCache;
            ApplicationModel applicationModel = (ApplicationModel)cache.GetModel(ModelIdentifier.APPLICATION);
            deviceSelection.UpdateSelection(currentDevice ?? applicationModel.CurrentDevice);
            UpdateViewTitle();
        }

        protected virtual void UpdateViewTitle()
        {
            this.Text = fileName != null ? viewName + " - " + System.IO.Path.GetFileName(fileName) : viewName;
        }

        public virtual void OnPropertyEvent(Property property, object propertyArguments)
        {
            if (property == Property.FILE_INFO)
            {
                FileInfo fileInfo = propertyArguments as FileInfo;
                if (fileInfo != null && fileInfo.FileType != null && modelIdentifier.Equals(fileInfo.FileType.ModelIdentifier))
                {
                    fileName = fileInfo.FileName;
                    UpdateViewTitle();
                }
            }
        }

        /// <summary>
        /// Reads the model from the boiler again; the view then shows boiler data, no file.
        /// </summary>
        protected virtual void readMenuItem_Click(object sender, EventArgs eventArgs)
        {
            fileName = null;
            guiControl.ShowView(ViewIdentifier.GetViewIdentifier(modelIdentifier.DataType));
        }

        protected virtual void openMenuItem_Click(object sender, EventArgs eventArgs)
        {
            guiControl.ShowFileData(modelIdentifier, null);
        }

        protected virtual void saveMenuItem_Click(object sender, EventArgs eventArgs)
        {
            guiControl.SendBoilerData(modelIdentifier, DataSource.FILE);
        }

        protected virtual void exportMenuItem_Click(object sender, EventArgs eventArgs)
        {
            guiControl.ExportFile(modelIdentifier);
        }

        protected virtual void printMenuItem_Click(object sender, EventArgs eventArgs)
        {
            guiControl.SendBoilerData(modelIdentifier, DataSource.PRINT);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && propertyService != null)
            {
                propertyService.UnregisterPropertyListener(this, Property.FILE_INFO);
                deviceSelection.Remove(deviceComboBox);
            }
            base.Dispose(disposing);
        }
    }
}
