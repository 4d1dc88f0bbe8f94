/*
 * Builds the identification tab view. Its identification menu groups the read, open, export and
 * print items inherited from GenericTabbedView. Two extra items, auto-detect and service-code,
 * start hidden and open other views through GuiControl. The constructor builds the menus, then
 * registers for sampling-source property events and application model changes, and Dispose
 * unregisters that same pair. Each application model change reruns SetControls, which sets menu
 * item access from the cache before the base class updates its own controls. SetTabPages writes
 * the page count into the header, and file-info events for identification files set the file name
 * used for the title.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Galdetor.Language;
using Galdetor.Gui;
using Galdetor.Gui.Component;
using Galdetor.Data;
using Galdetor.Model;
using Galdetor.Service;

namespace Galdetor.Gui
{
    /// <summary>
    /// Class <c>IdentificationsView</c> represents the main view in application.
    /// This class is used to show all views of identifications in separate tab.
    /// 
    /// In this view, is actual file name displayed.
    /// </summary>
    class IdentificationsView : GenericTabbedView, IPropertyListener, IModelListener
    {
        /// <summary>
        /// Concrete ModelCache cast from the constructor's IModelCache; SetControls and Dispose use
        /// this field rather than their arguments.
        /// </summary>
        private ModelCache modelCache;

        private ToolStripMenuItem identificationMenu = new ToolStripMenuItem();
        private ToolStripMenuItem autoDetectMenuItem = new ToolStripMenuItem();
        private ToolStripMenuItem serviceCodeMenuItem = new ToolStripMenuItem();

        /// <summary>
        /// Constructor of <c>IdentificationsView</c>.
        /// This constructor can be used only by inherited classes.
        /// </summary>
        protected IdentificationsView() {
        }

        /// <summary>
        /// Constructor of <c>IdentificationsView</c>.
        /// Used classes have to inherits class GenericTabbedView, language.
        /// If you want to listen on model changes you have to add these 
        /// classes in your registration of IModelListener.
        /// </summary>
        /// <param name="guiControl">Main parent</param>
        /// <param name="languageDictionary">Language Dictionary for text translation</param>
        /// <param name="modelCache">Cache of models</param>
        /// <param name="propertyService">Service for listening on property</param>
        public IdentificationsView(GuiControl guiControl, LanguageDictionary languageDictionary, IModelCache modelCache, PropertyService propertyService)
            : base(ModelIdentifier.IDENTIFICATION, guiControl, languageDictionary, propertyService, languageDictionary.GetText(DICTIONARY_TAG.TEXT_IDENTIFICATION), modelCache)
        {
            // The cast throws InvalidCastException if the supplied cache is some other IModelCache
            // implementation.
            this.modelCache = (ModelCache)modelCache;
            // Menus are built before the listeners are registered below, so a model change
            // arriving afterwards finds the menu items already in the strip.
            this.InitializeView();

            propertyService.RegisterPropertyListener(this, Property.SAMPLING_SOURCE_EVENT);
            modelCache.RegisterModelListener(this, ModelIdentifier.APPLICATION);

            guiControl.DisableLoadingIcon();
        }

        public override void SetControls(IModelCache _modelCache, DeviceIdentifier currentDevice)
        {
            // Both extra items start hidden in InitializeView; their state after this depends on
            // SetAccessibility for the AUTO_DETECT and SERVICE_CODE identifiers.
            this.SetAccessibility(autoDetectMenuItem, ModelIdentifier.AUTO_DETECT, this.modelCache);
            this.SetAccessibility(serviceCodeMenuItem, ModelIdentifier.SERVICE_CODE, this.modelCache);
            // The field is passed on, not the parameter, which lets OnModelChangeEvent call this
            // with null for the cache.
            base.SetControls(modelCache, currentDevice);
        }

        public override void SetTabPages(System.Collections.Generic.List<TabPage> tabPages)
        {
            base.SetTabPages(tabPages);

            // The title is refreshed after the base class has taken the new pages.
            UpdateViewTitle();

            // The header shows the number of tab pages as the device count; for example, three
            // pages give the translated label followed by " 3", while a null or empty list gives "
            // 0".
            if (tabPages != null && tabPages.Count > 0)
            {
                this.headerLabel.Text = this.languageDictionary.GetText(DICTIONARY_TAG.TEXT_NR_OF_DEVICES) + " " + tabPages.Count;
            }
            else
            {
                this.headerLabel.Text = this.languageDictionary.GetText(DICTIONARY_TAG.TEXT_NR_OF_DEVICES) + "  0";
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // These undo the two subscriptions made in the constructor, only on explicit
                // disposal.
                propertyService.UnregisterPropertyListener(this, Property.SAMPLING_SOURCE_EVENT);
                modelCache.UnregisterModelListener(this, ModelIdentifier.APPLICATION);
            }
        }

        private void InitializeView()
        {
            this.InitializeCommonMenuItems();
            this.UpdateViewTitle();

            this.autoDetectMenuItem.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_AUTODETECT_MENU);
            this.serviceCodeMenuItem.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_SERVICECODE_MENU);
            this.identificationMenu.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_IDENTIFICATION);

            // F5 triggers the inherited read item.
            this.readMenuItem.ShortcutKeys = Keys.F5;

            // Read comes first, then open and export, then print, split by two separators; this
            // menu has no save item.
            this.identificationMenu.DropDownItems.AddRange(new ToolStripItem[] { this.readMenuItem,
                                                                                 new ToolStripSeparator(),
                                                                                 this.openMenuItem, 
                                                                                 this.exportMenuItem,
                                                                                 new ToolStripSeparator(),
                                                                                 this.printMenuItem});

            this.menuStrip.Items.AddRange(new ToolStripItem[] { this.identificationMenu, autoDetectMenuItem, serviceCodeMenuItem });

            // Both items stay hidden until SetControls applies accessibility to them; F12 opens
            // the service code view.
            this.autoDetectMenuItem.Visible = false;
            this.serviceCodeMenuItem.Visible = false;
            this.serviceCodeMenuItem.ShortcutKeys = Keys.F12;

            this.autoDetectMenuItem.Click += new EventHandler(autoDetectMenuItem_Click);
            this.serviceCodeMenuItem.Click += new EventHandler(serviceCodeMenuItem_Click);
        }

        public void OnModelChangeEvent(ModelIdentifier modelIdentifier)
        {
            // Only application model changes are handled: SetControls reruns so menu access
            // follows the new application state, then the view takes focus unless it is being
            // disposed or already has focus.
            if (ModelIdentifier.APPLICATION == modelIdentifier)
            {
                this.SetControls(null, null);

                if (!this.Disposing && !this.Focused)
                {
                    this.Focus();
                }
            }
        }

        public override void OnPropertyEvent(Property property, object propertyArguments)
        {
            // The title is updated only when the file belongs to the identification model; files
            // of other types are ignored.
            if (property == Property.FILE_INFO)
            {
                FileInfo fileInfo = propertyArguments as FileInfo;
                if ((fileInfo.FileType.ModelIdentifier).Equals(ModelIdentifier.IDENTIFICATION))
                {
                    this.fileName = fileInfo.FileName;
                    this.UpdateViewTitle();
                }
            }
        }

        /// <summary>
        /// Both menu handlers only ask GuiControl to show another view by identifier.
        /// </summary>
        private void serviceCodeMenuItem_Click(object sender, EventArgs e)
        {
            this.guiControl.ShowView(ViewIdentifier.SERVICE_CODE);
        }

        private void autoDetectMenuItem_Click(object sender, EventArgs e)
        {
            this.guiControl.ShowView(ViewIdentifier.AUTO_DETECT);
        }
    }
}
