/*
 * Builds the parameters tab view, whose visible tabs depend on the user level held in the
 * application model. SetTabPages stores every candidate page, disposes the current ones, and adds
 * back the pages named after user levels up to the current one, then the message tab. When an
 * application model change reports a different user level, the tabs are disposed and the view
 * manager is asked for the parameter data view again. Before save, export and send, the message
 * tab's model is written to the model cache, and before read its message is cleared. The remaining
 * menu items open separate views by identifier.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Galdetor.Language;
using Galdetor.Gui;
using Galdetor.Gui.Component;
using Galdetor.Data;
using Galdetor.Model;
using Galdetor.Service;

namespace Galdetor.Gui
{
    /// <summary>
    /// Class <c>ParametersView</c> represents the main view in application.
    /// This class is used to show all views of parameters in separate tab.
    /// In this view, is actual file name and current level user displayed.
    /// In this class are also set accessbility for user by user level.
    /// </summary>
    class ParametersView : GenericTabbedView, IModelListener
    {
        /// <summary>
        /// Concrete cache cast from the constructor argument; it is also read by UpdateViewTitle
        /// and SetTabPages to get the application model.
        /// </summary>
        private ModelCache modelCache;
        /// <summary>
        /// Holds every page passed to SetTabPages, including those above the user's level;
        /// GetTabPage searches this list by name, and it stays null until the first SetTabPages
        /// call.
        /// </summary>
        private List<TabPage> allTabPages;
        /// <summary>
        /// User level last applied to the tabs; each application change compares it with the model
        /// to decide whether to rebuild.
        /// </summary>
        private UserLevel userLevel;

        private ToolStripMenuItem parametersMenu = new ToolStripMenuItem();
        private ToolStripMenuItem sendMenuItem = new ToolStripMenuItem();
        private ToolStripMenuItem passwordMenu = new ToolStripMenuItem();
        private ToolStripMenuItem passwordMenuItem = new ToolStripMenuItem();
        private ToolStripMenuItem dfduMenuItem = new ToolStripMenuItem();
        private ToolStripMenuItem configNrMenuItem = new ToolStripMenuItem();

        /// <summary>
        /// Constructor of <c>ParametersView</c>.
        /// This constructor can be used only by inherited classes.
        /// </summary>
        protected ParametersView()
        {
        }

        /// <summary>
        /// Constructor of <c>ParametersView</c>.
        /// Used classes have to inherits class GenericTabbedView, language.
        /// If you want to listen on model changes you have to add these 
        /// classes in your registration of IModelListener.
        /// </summary>
        /// <param name="guiControl">Main parent</param>
        /// <param name="languageDictionary">Language Dictionary for text translation</param>
        /// <param name="modelCache">Cache of models</param>
        /// <param name="propertyService">Service for listening on property</param>
        public ParametersView(GuiControl guiControl, LanguageDictionary languageDictionary, IModelCache modelCache, PropertyService propertyService)
            : base(ModelIdentifier.PARAMETER, guiControl, languageDictionary, propertyService, languageDictionary.GetText(DICTIONARY_TAG.TEXT_PARAMETERS), modelCache)
        {
            this.modelCache = (ModelCache)modelCache;
            // The level is read here so that the first SetTabPages call filters with the level in
            // force when the view is made.
            ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
            this.userLevel = applicationModel.UserLevel;
            modelCache.RegisterModelListener(this, ModelIdentifier.APPLICATION);
            propertyService.RegisterPropertyListener(this, Property.CURRENT_DEVICE_CHANGED);
            propertyService.RegisterPropertyListener(this, Property.FORCE_DISCOVER_BOILER);
            // Menus are built after the listeners are registered, with both extra items hidden.
            this.InitializeView();

            guiControl.DisableLoadingIcon();
        }

        public override void SetControls(IModelCache modelCache, DeviceIdentifier currentDevice)
        {
            // Access to the two hidden items is set from their own model identifiers in the passed
            // cache, which is cast to ModelCache.
            this.SetAccessibility(this.dfduMenuItem, ModelIdentifier.DF_DU, (ModelCache)modelCache);
            this.SetAccessibility(this.configNrMenuItem, ModelIdentifier.BOILER_CONFIG_NR, (ModelCache)modelCache);
            ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);

            base.SetControls(modelCache, currentDevice);

            // The title is refreshed after the base update so it shows the current device name.
            this.UpdateViewTitle();
        }
        public override void SetTabPages(System.Collections.Generic.List<TabPage> tabPages)
        {
            // The application model supplies the current device whose parameter data decides the
            // header label.
            ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
            
            // Layout is suspended while pages are removed and added, then resumed with a single
            // layout pass at the end.
            this.SuspendLayout();

            // Pages are disposed from the last index down; disposing a control removes it from its
            // parent, so counting down keeps the remaining indices valid.
            for (int i = this.tabControl.TabPages.Count - 1; i > -1; i--)
            {
                this.tabControl.TabPages[i].Dispose();
            }
            this.tabControl.TabPages.Clear();

            // The new list replaces the old one, so later lookups see only these pages.
            this.allTabPages = tabPages;

            UpdateViewTitle();
            UpdateTabPages(applicationModel.CurrentDevice);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The title is the view name, a space, and the current device name taken from the
        /// application model.
        /// </summary>
        protected override void UpdateViewTitle()
        {
            string currentDeviceName = ((ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION)).CurrentDeviceName;

            this.Text = viewName + " " + currentDeviceName;
        }



        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                modelCache.UnregisterModelListener(this, ModelIdentifier.APPLICATION);
            }
        }

        private void InitializeView()
        {
            this.InitializeCommonMenuItems();

            // Read and send come first, then open, save and export, then print; the password menu
            // holds one item that opens the login view.
            this.parametersMenu.DropDownItems.AddRange(new ToolStripItem[] { this.readMenuItem,
                                                                             sendMenuItem,
                                                                             new ToolStripSeparator(),
                                                                             this.openMenuItem, 
                                                                             this.saveMenuItem,
                                                                             this.exportMenuItem,
                                                                             new ToolStripSeparator(),
                                                                             this.printMenuItem});

            this.passwordMenu.DropDownItems.AddRange(new ToolStripItem[] { passwordMenuItem });

            this.menuStrip.Items.AddRange(new ToolStripItem[] { this.parametersMenu, dfduMenuItem, configNrMenuItem, passwordMenu });

            this.UpdateViewTitle();

            this.parametersMenu.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_PARAMETERS);
            this.sendMenuItem.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_SEND_TO_DEVICE);
            this.passwordMenu.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_PASSWORD);
            this.passwordMenuItem.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_PASSWORD);
            this.dfduMenuItem.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_SET_DFDU);
            this.configNrMenuItem.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_SET_BOILER_CONFIG_NR);

            // Both items stay hidden until SetControls applies accessibility to them.
            this.dfduMenuItem.Visible = false;
            this.configNrMenuItem.Visible = false;

            this.sendMenuItem.Click += new EventHandler(sendMenuItem_Click);
            this.passwordMenuItem.Click += new EventHandler(passwordMenuItem_Click);
            this.dfduMenuItem.Click += new EventHandler(dfduMenuItem_Click);
            this.configNrMenuItem.Click += new EventHandler(configNrMenuItem_Click);
            
            // F6 sends to the device and F4 opens the login view.
            this.sendMenuItem.ShortcutKeys = Keys.F6;
            this.passwordMenuItem.ShortcutKeys = Keys.F4;
        }

        private void UpdateTabPages(DeviceIdentifier currentDevice)
        {
            // Parameter data for the given device; a null result means no data, and
            // LoadDataCollectionModel then shows the header label.
            IDataCollectionModel dataCollectionModel = modelCache.GetDataCollectionModel(ModelIdentifier.PARAMETER, currentDevice);

            this.LoadDataCollectionModel(dataCollectionModel);

            // The tab control is redrawn after its pages changed.
            this.tabControl.Refresh();
            this.tabControl.Invalidate();
        }

        private void LoadDataCollectionModel(IDataCollectionModel dataCollectionModel)
        {
            UserLevel userLevelForTab;
            int itemCount = 0;

            // The loop assumes the UserLevel values from GUEST to SUPERVISOR are consecutive;
            // tabs are matched by the enum name, so renaming a level hides its tab.
            for (userLevelForTab = UserLevel.GUEST; userLevelForTab <= UserLevel.SUPERVISOR; userLevelForTab++)
            {
                // A level's page is added only if it exists and its level does not exceed the
                // user's level; for example, with the user one level above GUEST, the GUEST page
                // and that level's page are added and higher ones are skipped.
                TabPage tabPage = GetTabPage(userLevelForTab.ToString());
                if (tabPage != null && userLevelForTab <= userLevel)
                {
                    tabPage.Show();
                    this.AddTabPage(tabPage);
                }

                if (dataCollectionModel != null)
                {
                    // Items are counted for every level in the range, not only for the levels
                    // whose tabs are shown.
                    itemCount += dataCollectionModel.GetDataCollectionItems((int)userLevelForTab).Count;
                }
            }

            // The header label is visible only when there is no parameter data for the device.
            if (dataCollectionModel == null)
            {
                this.headerLabel.Visible = true;
            }
            else
            {
                this.headerLabel.Visible = false;
            }

            // The message tab is added last, after the level tabs, whenever it is among the stored
            // pages.
            TabPage messageTabPage = GetTabPage(MessageTabPage.GetName());
            if (messageTabPage != null)
            {
                this.AddTabPage(messageTabPage);
            }
        }

        /// <summary>
        /// Linear search by Name that returns the first match, or null when nothing matches or no
        /// list has been stored yet.
        /// </summary>
        private TabPage GetTabPage(string tabPageName)
        {
            if (this.allTabPages != null)
            {
                foreach (TabPage tabPage in this.allTabPages)
                {
                    if (tabPageName.Equals(tabPage.Name))
                    {
                        return tabPage;
                    }
                }
            }

            return null;
        }

        private void UpdateMessageModel()
        {
            // The cast throws if a page carrying the message tab name is not a MessageTabPage;
            // with no such page or no model, nothing is written to the cache.
            MessageTabPage messageTabPage = (MessageTabPage)GetTabPage(MessageTabPage.GetName());
            if (messageTabPage != null)
            {
                MessageModel messageModel = messageTabPage.GetMessageModel();
                if (messageModel != null)
                {
                    modelCache.ChangeModel(messageModel);
                }
            }
        }

        public void OnModelChangeEvent(ModelIdentifier modelIdentifier)
        {
            if (ModelIdentifier.APPLICATION == modelIdentifier)
            {
                ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
                UserLevel userLevelTemp = applicationModel.UserLevel;
                
                // Tabs are rebuilt only when the level actually changed; other application changes
                // leave them in place.
                if (this.userLevel != userLevelTemp)
                {
                    this.userLevel = userLevelTemp;
                    // The tabs are built again through the view manager, for the new level.
                    for (int i = this.tabControl.TabPages.Count - 1; i > -1; i--)
                    {
                        this.tabControl.TabPages[i].Dispose();
                    }
                    this.tabControl.TabPages.Clear();
                    this.guiControl.ViewManager.GetDataView(ModelIdentifier.PARAMETER, applicationModel.CurrentDevice);
                }

                // Focus is taken on each application change unless the view is being disposed or
                // already has focus.
                if (!this.Disposing && !this.Focused)
                {
                    this.Focus();
                }

                // The shared device selection follows the application model's current device on
                // every application change.
                GenericTabbedView.DeviceSelection.UpdateSelection(applicationModel.CurrentDevice);
            }
        }

        public override void OnPropertyEvent(Property property, object propertyArguments)
        {
            if (Property.FORCE_DISCOVER_BOILER == property)
            {
            }
            else if (property == Property.FILE_INFO)
            {
                FileInfo fileInfo = propertyArguments as FileInfo;
                // The title changes only for parameter files; the stored file name comes from the
                // event argument.
                if ((fileInfo.FileType.ModelIdentifier).Equals(ModelIdentifier.PARAMETER))
                {
                    this.fileName = fileInfo.FileName;
                    this.UpdateViewTitle();
                }
            }
        }

        protected override void saveMenuItem_Click(object sender, EventArgs eventArgs)
        {
            // The message tab's model is written to the cache first, so the cache holds the
            // current message before the base save runs.
            UpdateMessageModel();
            base.saveMenuItem_Click(sender, eventArgs);
        }

        protected override void exportMenuItem_Click(object sender, EventArgs eventArgs)
        {
            // As with save, the message model is put into the cache before the base export runs.
            UpdateMessageModel();
            base.exportMenuItem_Click(sender, eventArgs);
        }

        protected override void readMenuItem_Click(object sender, EventArgs eventArgs)
        {
            // The message text is cleared before a read; the as-cast leaves a non-message page
            // untouched.
            MessageTabPage messageTabPage = GetTabPage(MessageTabPage.GetName()) as MessageTabPage;
            if (messageTabPage != null)
            {
                messageTabPage.Message = "";
            }
            base.readMenuItem_Click(sender, eventArgs);
        }

        private void dfduMenuItem_Click(object sender, EventArgs e)
        {
            this.guiControl.ShowView(ViewIdentifier.DF_DU);
        }

        private void configNrMenuItem_Click(object sender, EventArgs e)
        {
            this.guiControl.ShowView(ViewIdentifier.BOILER_CONFIG_NR);
        }

        private void sendMenuItem_Click(object sender, EventArgs eventArgs)
        {
            // Sending happens only when the tab control has more than one child control, for
            // example one level tab plus the message tab; with one or none, nothing is sent.
            if (this.tabControl.Controls.Count > 1)
            {
                UpdateMessageModel();
                // Data is sent from the model cache, which is why the message model is written to
                // the cache just before.
                guiControl.SendBoilerData(ModelIdentifier.PARAMETER, DataSource.MODEL_CACHE);
            }
        }

        /// <summary>
        /// The password item only opens the login view; a level change made there reaches this view
        /// through OnModelChangeEvent.
        /// </summary>
        private void passwordMenuItem_Click(object sender, EventArgs eventArgs)
        {
            this.guiControl.ShowView(ViewIdentifier.LOGIN);
        }
    }
}
