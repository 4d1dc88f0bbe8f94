/*
 * Shows boiler failure data in a tabbed window and builds a Failures menu from inherited read,
 * open, save, export and print items, plus a reset item that asks the GUI control to send failure
 * data. The constructor casts the cache to ModelCache, builds the menu, then registers for
 * application model changes. The title joins the view name with the current device name. It is
 * refreshed when tab pages are set and when a property event names a failure file. That file name
 * also decides whether reset is enabled.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Language;
using Galdetor.Model;
using Galdetor.Service;

namespace Galdetor.Gui
{
    /// <summary>
    /// A view for handling the failure data from the boilers.
    /// </summary>
    class FailuresView : GenericTabbedView, IModelListener
    {
        protected FailuresView()
        {
        }

        /// <summary>
        /// Model elements
        /// </summary>
        private ModelCache modelCache;
        
        /// <summary>
        /// Menu elements
        /// </summary>
        private ToolStripMenuItem failureMenu = new ToolStripMenuItem();
        
        /// <summary>
        /// Reset failure item, used to reset failures or error messages
        /// </summary>
        private ToolStripMenuItem resetFailuresMenuItem = new ToolStripMenuItem();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="guiControl">Gui control</param>
        /// <param name="languageDictionary">Language</param>
        /// <param name="propertyService">Property service</param>
        /// <param name="modelCache">Model cache</param>
        public FailuresView(
            GuiControl guiControl, 
            LanguageDictionary languageDictionary, 
            PropertyService propertyService, 
            IModelCache modelCache)
            : base(
                ModelIdentifier.FAILURE, 
                guiControl,
                languageDictionary,
                propertyService, 
                languageDictionary.GetText(DICTIONARY_TAG.TEXT_FAILURES), modelCache)
        {
            // The cast means the cache passed in must be a ModelCache, since this view later uses
            // its listener registration and BoilerIdentifier.
            this.modelCache = (ModelCache)modelCache;
            InitializeView();
            // Only application model changes are subscribed, so OnModelChangeEvent here reacts to
            // device changes.
            this.modelCache.RegisterModelListener(this, ModelIdentifier.APPLICATION);
            guiControl.DisableLoadingIcon();
        }
        
        /// <summary>
        /// Constructs the view
        /// </summary>
        private void InitializeView()
        {
            // The common menu items are prepared before the read, open, save, export and print
            // fields get their text and are placed in the Failures menu below.
            InitializeCommonMenuItems();

            // Reset visibility depends on the boiler type known at construction time.
            SetVisibility();

            UpdateViewTitle();

            failureMenu.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_FAILURES);
            resetFailuresMenuItem.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_RESET);

            // This view overrides the read item's text with failure-specific wording.
            readMenuItem.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_READ_FAILS_OR_ERRORS);

            failureMenu.DropDownItems.AddRange(new ToolStripItem[] { 
                resetFailuresMenuItem,
                new ToolStripSeparator(),
                readMenuItem,
                new ToolStripSeparator(),
                openMenuItem,
                saveMenuItem,
                exportMenuItem,
                new ToolStripSeparator(),
                printMenuItem
            }); 

            menuStrip.Items.AddRange(new ToolStripItem[] { failureMenu });

            resetFailuresMenuItem.Click += new System.EventHandler(resetMenuItem_Click);
        }

        protected override void UpdateViewTitle()
        {
            // The application model must be an ApplicationModel, or the cast throws.
            string appendTitle = ((ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION)).CurrentDeviceName;
            Text = viewName + " " + appendTitle;
        }

        /// <summary>
        /// Tells the number of failures at the moment
        /// </summary>
        private void UpdateFailureCountText()
        {
            // The header number comes from the last tab's Name, not from the tab count. For
            // example, tabs named "2" and "5" produce 5.
            int tabCount = tabControl.Controls.Count;
            if (tabCount > 0)
            {
                // Every last tab must be named with an integer, or int.Parse throws a
                // FormatException.
                tabCount = int.Parse(tabControl.Controls[tabCount - 1].Name);
                headerLabel.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_FAILURES_NR_OF) + " " + tabCount;
            }
            else
                headerLabel.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_NO_FAILURES);
        }

        /// <summary>
        /// Sets the tab pages. Fill the tab pages with data
        /// </summary>
        /// <param name="tabPages">Array of tab pages to set.</param>
        public override void SetTabPages(List<TabPage> tabPages)
        {
            base.SetTabPages(tabPages);

            UpdateViewTitle();

            // Once a failure file name has been recorded by OnPropertyEvent, reset is disabled.
            // Reset is enabled again only while fileName is null.
            if (null != fileName)
                resetFailuresMenuItem.Enabled = false;  
            else
                resetFailuresMenuItem.Enabled = true;

            // This runs after the base class has set the pages, so the header reads the new last
            // tab.
            UpdateFailureCountText();
        }

        private void SetVisibility()
        {
            // With no boiler identified, the reset item keeps its current visibility.
            if (modelCache.BoilerIdentifier != null)
            {
                // Boilers reporting protocol number 5 get no reset item.
                if (5 == modelCache.BoilerIdentifier.BoilerType.ProtocolNumber)
                {
                    resetFailuresMenuItem.Visible = false;
                }
                else
                {
                    resetFailuresMenuItem.Visible = true;
                }
            }
        }

        /// <summary>
        /// Sends a message for resetting the failures.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="eventArgs">Arguments.</param>
        private void resetMenuItem_Click(object sender, System.EventArgs eventArgs)
        {
            // The reset is sent for the failure model and tagged as coming from a menu selection.
            guiControl.SendBoilerData(
                ModelIdentifier.FAILURE,
                Data.DataSource.MENU_SELECTION);
        }

        #region IPropertyListener Members

        /// <summary>
        /// Handles property events
        /// </summary>
        /// <param name="property">Property</param>
        /// <param name="propertyArguments">Event arguments</param>
        public override void OnPropertyEvent(Property property, object propertyArguments)
        {
            if (property.Equals(Property.FILE_INFO))
            {
                // The arguments must be a FileInfo. Otherwise `as` yields null and the next line
                // throws.
                FileInfo fileInfo = propertyArguments as FileInfo;
                // Only file information for failure files changes this view's file name and title.
                if (fileInfo.FileType.ModelIdentifier.Equals(ModelIdentifier.FAILURE))
                {
                    // Get file name
                    fileName = fileInfo.FileName;
                    UpdateViewTitle();
                }
            }
        }

        #endregion

        #region IModelListener Members

        /// <summary>
        /// Model change events are listened
        /// </summary>
        /// <param name="modelIdentifier">Model identifier</param>
        public void OnModelChangeEvent(ModelIdentifier modelIdentifier)
        {
            if (modelIdentifier.Equals(ModelIdentifier.APPLICATION))
            {
                ApplicationModel model = (ApplicationModel)modelCache.GetModel(modelIdentifier);
                // The device selection follows the current device. The window title is not
                // refreshed here.
                DeviceSelection.UpdateSelection(model.CurrentDevice);
            }
        }

        #endregion
    }
}
