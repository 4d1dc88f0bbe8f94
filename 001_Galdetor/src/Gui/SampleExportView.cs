/*
 * Lets the user check sample items in a tree and write their recorded samples to a spreadsheet
 * file. The tree control, built over the form's TreeView, reports the checked items, and its
 * change event enables the export button. The button asks for a file name, and Export hands a
 * sample collection of the checked items to ApplicationControl. On success the view closes; on
 * failure the error text appears in the red label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Gui.Component;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Gui
{
    /// <summary>
    /// Exports the recorded samples to a spreadsheet file: the user checks the items to export in
    /// a tree of the sample items, grouped by kind, and chooses the file; the samples of the
    /// checked items are written through the application's exporter.
    /// </summary>
    public class SampleExportView : Form
    {
        private ApplicationControl applicationControl;
        private IModelCache modelCache;
        private LanguageDictionary languageDictionary;
        private string defaultFileName;
        private TreeView itemTreeView;
        /// <summary>
        /// Created in the constructor after InitializeComponent, because it fills itemTreeView,
        /// which must exist first.
        /// </summary>
        private ConfigurationTreeControl configurationTreeControl;
        private Label errorLabel;
        private Button exportButton;
        private Button cancelButton;

        public SampleExportView(ApplicationControl applicationControl, IModelCache modelCache, LanguageDictionary languageDictionary,
            string defaultFileName)
        {
            this.applicationControl = applicationControl;
            this.modelCache = modelCache;
            this.languageDictionary = languageDictionary;
            this.defaultFileName = defaultFileName;

            InitializeComponent();
            // The cache must be the concrete ModelCache; any other IModelCache implementation
            // makes this cast throw InvalidCastException.
            configurationTreeControl = new ConfigurationTreeControl(languageDictionary, (ModelCache)modelCache, itemTreeView);
            configurationTreeControl.OnSelectedItemsChangedEvent += new EventHandler(configurationTreeControl_OnSelectedItemsChangedEvent);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            itemTreeView = new TreeView();
            itemTreeView.CheckBoxes = true;
            itemTreeView.Dock = DockStyle.Fill;

            errorLabel = new Label();
            errorLabel.Dock = DockStyle.Bottom;
            errorLabel.Height = 22;
            errorLabel.ForeColor = Color.Red;
            errorLabel.TextAlign = ContentAlignment.MiddleLeft;

            exportButton = DialogLayout.CreateButton("Export...", new EventHandler(exportButton_Click));
            exportButton.Enabled = false;
            cancelButton = DialogLayout.CreateButton("Cancel", new EventHandler(cancelButton_Click));
            FlowLayoutPanel buttonPanel = DialogLayout.CreateButtonPanel(cancelButton, exportButton);

            this.Controls.Add(itemTreeView);
            this.Controls.Add(errorLabel);
            this.Controls.Add(buttonPanel);
            this.AcceptButton = exportButton;
            this.CancelButton = cancelButton;
            this.Text = "Export";
            this.Padding = new Padding(6);
            this.ShowInTaskbar = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(360, 440);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void configurationTreeControl_OnSelectedItemsChangedEvent(object sender, EventArgs e)
        {
            // Keeps the export button enabled only while at least one item is checked;
            // InitializeComponent leaves it disabled at the start.
            exportButton.Enabled = configurationTreeControl.HasSelectedItems;
        }

        private void exportButton_Click(object sender, EventArgs e)
        {
            // With nothing checked, the handler returns before any file dialog opens.
            if (configurationTreeControl.SelectedConfigurationItems.Count == 0)
            {
                return;
            }
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.AddExtension = true;
            dialog.DefaultExt = FileType.ExcelFileType.Extension;
            dialog.Filter = FileType.ExcelFileType.Filter;
            dialog.FileName = defaultFileName;
            // Cancelling the file dialog leaves the view open with its check marks unchanged.
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            Export(dialog.FileName);
        }

        /// <summary>
        /// Writes the samples of the checked items to the file; the view closes when it is
        /// written and tells why when it is not.
        /// </summary>
        private void Export(string fileName)
        {
            // The old cursor is kept so that both the failure path and the success path can put it
            // back.
            Cursor cursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // Takes the sample data of every device, limited to the checked configuration
                // items.
                SampleCollectionModel sampleCollectionModel = new SampleCollectionModel(
                    modelCache.GetDataModels(ModelIdentifier.SAMPLE), configurationTreeControl.SelectedConfigurationItems);
                applicationControl.ExportDataFile(sampleCollectionModel, languageDictionary, fileName);
            }
            catch (Exception exception)
            {
                this.Cursor = cursor;
                // The view stays open, so the user can pick another file or change the check marks
                // and try again.
                errorLabel.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_COULD_NOT_CREATE_FILE) + " " + exception.Message;
                return;
            }
            this.Cursor = cursor;
            this.Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
