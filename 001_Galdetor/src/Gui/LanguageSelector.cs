/*
 * Asks for the program language in a dialog that lists each LanguageName whose dictionary loads
 * through the FileManager. The list selects the given language, or the first listed one if that
 * language did not load. OK, or a double-click in the list, stores the chosen value in
 * SelectedLanguageName and closes the dialog with DialogResult.OK. Cancel closes with
 * DialogResult.Cancel and leaves the choice null. The list items are the enum values themselves,
 * and the Format handler only changes how they are displayed.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.IO;

namespace Galdetor.Gui
{
    /// <summary>
    /// Lets the user choose the language of the program on its first start. It lists the
    /// languages whose language file loads, each by its own name, with the current language
    /// chosen. It is shown before any language is loaded, so its own texts are English.
    /// </summary>
    public class LanguageSelector : Form
    {
        private FileManager fileManager;
        private ListBox languageListBox;
        private Button okButton;
        private Button cancelButton;
        /// <summary>
        /// Nullable so that "nothing chosen" differs from every enum value.
        /// </summary>
        private LanguageName? selectedLanguageName;

        public LanguageSelector(FileManager fileManager, LanguageName languageName)
        {
            this.fileManager = fileManager;

            InitializeComponent();
            LoadLanguages(languageName);
        }

        /// <summary>
        /// The language chosen with OK; null until then.
        /// </summary>
        public LanguageName? SelectedLanguageName
        {
            get { return selectedLanguageName; }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            Label headerLabel = new Label();
            headerLabel.Text = "Choose the language of the program:";
            headerLabel.Dock = DockStyle.Top;
            headerLabel.Height = 24;
            headerLabel.TextAlign = ContentAlignment.MiddleLeft;

            languageListBox = new ListBox();
            languageListBox.Dock = DockStyle.Fill;
            languageListBox.IntegralHeight = false;
            languageListBox.FormattingEnabled = true;
            languageListBox.Format += new ListControlConvertEventHandler(languageListBox_Format);
            languageListBox.DoubleClick += new EventHandler(okButton_Click);
            languageListBox.SelectedIndexChanged += new EventHandler(languageListBox_SelectedIndexChanged);

            okButton = DialogLayout.CreateButton("OK", new EventHandler(okButton_Click));
            okButton.Enabled = false;
            cancelButton = DialogLayout.CreateButton("Cancel", null);
            cancelButton.DialogResult = DialogResult.Cancel;
            FlowLayoutPanel buttonPanel = DialogLayout.CreateButtonPanel(cancelButton, okButton);

            this.Controls.Add(languageListBox);
            this.Controls.Add(headerLabel);
            this.Controls.Add(buttonPanel);
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.Text = Application.ProductName + " - Language";
            this.Padding = new Padding(6);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(300, 300);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void LoadLanguages(LanguageName current)
        {
            foreach (LanguageName languageName in Enum.GetValues(typeof(LanguageName)))
            {
                try
                {
                    // The dictionary is loaded only as a test and its result is discarded. Any
                    // exception leaves the language out of the list.
                    fileManager.LoadLanguageDictionary(languageName);
                }
                catch (Exception)
                {
                    // no language file, or one that does not load: the language is not offered
                    continue;
                }
                languageListBox.Items.Add(languageName);
                if (languageName == current)
                {
                    languageListBox.SelectedItem = languageName;
                }
            }
            // If no language loads, the list stays empty and OK stays disabled.
            if (languageListBox.SelectedIndex == -1 && languageListBox.Items.Count > 0)
            {
                languageListBox.SelectedIndex = 0;
            }
        }

        private void languageListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // OK starts disabled and follows the selection. Selecting an item in LoadLanguages
            // raises this event and enables it.
            okButton.Enabled = languageListBox.SelectedItem != null;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // A double-click also routes here, so this guard covers the case where nothing is
            // selected.
            if (languageListBox.SelectedItem != null)
            {
                selectedLanguageName = (LanguageName)languageListBox.SelectedItem;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// A language is shown by its own name and its code ("Nederlands (NL)").
        /// </summary>
        private void languageListBox_Format(object sender, ListControlConvertEventArgs e)
        {
            string code = e.ListItem.ToString();
            try
            {
                // The enum name in lower case is used as the culture name. For example, "NL"
                // becomes "nl", which gives the native name "Nederlands" and the displayed text
                // "Nederlands (NL)". The first letter is upper-cased with the culture's own rules,
                // because native names can start in lower case.
                CultureInfo culture = CultureInfo.GetCultureInfo(code.ToLowerInvariant());
                string name = culture.NativeName;
                e.Value = name.Substring(0, 1).ToUpper(culture) + name.Substring(1) + " (" + code + ")";
            }
            catch (Exception)
            {
                // A name that is not a known culture throws, and the bare code is shown instead.
                e.Value = code;
            }
        }
    }
}
