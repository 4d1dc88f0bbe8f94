/*
 * Shows the error contents of the ERROR model as tab pages under an Errors menu whose items read,
 * open, save, export, print and reset errors. Construction builds the menu, applies boiler-type
 * visibility and sets the title, and then registers the view for APPLICATION model changes, which
 * refresh the device selection. The tab pages come in through SetTabPages, which also updates the
 * header count and turns the reset item on or off depending on whether a file name has been
 * recorded. File-open events for ERROR files set that file name and retitle the view.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Language;
using Galdetor.Model;
using Galdetor.Service;

namespace Galdetor.Gui
{
  /// <summary>
  /// The ErrorsView is a view for viewing file contents of model
  /// ERROR.
  /// </summary>
  class ErrorsView : GenericTabbedView, IModelListener
  {
    private readonly ToolStripMenuItem errorMenu = new ToolStripMenuItem();
    private readonly ToolStripMenuItem resetErrorsMenuItem = new ToolStripMenuItem();
    private readonly ModelCache modelCache;

    protected ErrorsView() { }

    public ErrorsView(GuiControl guiControl, LanguageDictionary languageDictionary, PropertyService propertyService, IModelCache modelCache) 
      : base(ModelIdentifier.ERROR, guiControl, languageDictionary, propertyService, languageDictionary.GetText(DICTIONARY_TAG.TEXT_ERRORS), modelCache)
    {
      // The interface is cast to the concrete ModelCache so that BoilerIdentifier and
      // RegisterModelListener can be used, so any other IModelCache implementation makes this cast
      // throw.
      this.modelCache = (ModelCache)modelCache;
      // InitializeView runs before listener registration, so the menu and title are in place
      // before any model change reaches OnModelChangeEvent.
      InitializeView();
      this.modelCache.RegisterModelListener(this, ModelIdentifier.APPLICATION);
      guiControl.DisableLoadingIcon();
    }

    /// <summary>
    /// Builds the error menu and its menu items.
    /// </summary>
    private void InitializeView()
    {
      // The shared read, open, save, export and print items are created here, before they are
      // placed in the drop-down below.
      this.InitializeCommonMenuItems();
      this.SetVisibility();
      this.UpdateViewTitle();
      this.errorMenu.Text = this.languageDictionary.GetText(DICTIONARY_TAG.TEXT_ERRORS);
      this.resetErrorsMenuItem.Text = this.languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_RESET);
      this.readMenuItem.Text = this.languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_READ_FAILS_OR_ERRORS);
      this.errorMenu.DropDownItems.AddRange(new ToolStripItem[]
                                              {
                                                resetErrorsMenuItem,
                                                new ToolStripSeparator(),
                                                readMenuItem,
                                                new ToolStripSeparator(),
						                                    openMenuItem,
                                                saveMenuItem,
                                                exportMenuItem,
                                                new ToolStripSeparator(),
                                                printMenuItem
                                              });
      this.menuStrip.Items.AddRange(new ToolStripItem[] { errorMenu });
      this.resetErrorsMenuItem.Click += resetMenuItem_Click;
    }

    private void UpdateErrorCountText()
    {
      // Each error occupies one tab page, so zero pages means there is nothing to show and the
      // no-errors text is used.
      int errorCount = this.tabControl.Controls.Count;
      if (errorCount == 0)
      {
        this.headerLabel.Text = this.languageDictionary.GetText(DICTIONARY_TAG.TEXT_NO_ERRORS);
        return;
      }
      // The total comes from the last page's Name rather than the page count, so each page Name
      // must parse as an integer; for example, pages named "1", "2" and "3" give a count of 3.
      errorCount = int.Parse(this.tabControl.Controls[errorCount - 1].Name);
      this.headerLabel.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_ERRORS_NR_OF) + " " + errorCount;
    }

    /// <summary>
    /// The errors view is given its tab layout (pages) from ViewManager.
    /// </summary>
    /// <param name="tabPages">a list of tab page for this view</param>
    public override void SetTabPages(List<TabPage> tabPages)
    {
      base.SetTabPages(tabPages);
      this.UpdateViewTitle();

      // A recorded file name means the errors came from a file, so resetting the boiler from this
      // view is disabled.
      if (fileName != null)
      {
        resetErrorsMenuItem.Enabled = false;
      }
      else
      {
        resetErrorsMenuItem.Enabled = true;
      }
      this.UpdateErrorCountText();
    }

    /// <summary>
    /// Sets visibility of different menu item depending on boiler type.
    /// </summary>
    private void SetVisibility()
    {
      // With no boiler identified, the reset item keeps its current visibility.
      if (this.modelCache.BoilerIdentifier != null)
      {
        // Boilers with protocol number 5 get no reset option.
        if (5 == this.modelCache.BoilerIdentifier.BoilerType.ProtocolNumber)
        {
          this.resetErrorsMenuItem.Visible = false;
          return;
        }
        this.resetErrorsMenuItem.Visible = true;
      }
    }


    protected override void UpdateViewTitle()
    {
      var aModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
      var name = aModel.CurrentDeviceName;
      // The title joins the view name with the current device name, separated by a space.
      this.Text = viewName + " " + name;
    }

    /**
     * Reset option was pressed. Send information to component.
     */
    private void resetMenuItem_Click(object sender, EventArgs eventArgs)
    {
      // Reset sends ERROR model data toward the boiler through GuiControl rather than changing the
      // view directly.
      guiControl.SendBoilerData(ModelIdentifier.ERROR, DataSource.BOILER);
    }

    /// <summary>
    /// Something has happen depending on users action, e.g open file or read errors from boiler.
    /// </summary>
    /// <param name="property">what has happen</param>
    /// <param name="propertyArguments">property's arguments</param>
    public override void OnPropertyEvent(Property property, object propertyArguments)
    {
      if (property.Equals(Service.Property.FILE_INFO))
      {
        FileInfo fileInfo = propertyArguments as FileInfo;
        // Only files whose type belongs to the ERROR model change this view's file name and title;
        // file events for other models are ignored.
        if (fileInfo.FileType.ModelIdentifier.Equals(ModelIdentifier.ERROR))
        {
          fileName = fileInfo.FileName;
          this.UpdateViewTitle();
        }
      }
    }

    /// <summary>
    /// OnModelChange for ErrorsView.
    /// </summary>
    /// <param name="modelIdentifier"></param>
    public void OnModelChangeEvent(ModelIdentifier modelIdentifier)
    {
      if (modelIdentifier.Equals(ModelIdentifier.APPLICATION))
      {
        ApplicationModel appModel = (ApplicationModel)modelCache.GetModel(modelIdentifier);
        // When the application model changes, the device selection is synchronised to its current
        // device.
        DeviceSelection.UpdateSelection(appModel.CurrentDevice);
      }
    }
  }
}
