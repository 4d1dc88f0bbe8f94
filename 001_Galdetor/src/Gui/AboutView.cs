/*
 * Fills a fixed-size About dialog. InitializeComponent builds the labels, the read-only text box
 * and the OK button, which both accepts and cancels. LoadInformation then reads the application
 * model and the current boiler identifier from the model cache and writes the product name,
 * program version, file versions and boiler lines into those controls.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Gui
{
    /// <summary>
    /// Shows the program's name and version, the versions of its language and configuration
    /// files and, when a boiler is known, the boiler with its software and parameter versions.
    /// </summary>
    public class AboutView : Form
    {
        private LanguageDictionary languageDictionary;
        private IModelCache modelCache;
        private Label productLabel;
        private Label versionLabel;
        private TextBox detailsTextBox;
        private Button closeButton;

        public AboutView(LanguageDictionary languageDictionary, IModelCache modelCache)
        {
            this.languageDictionary = languageDictionary;
            this.modelCache = modelCache;

            // The controls must exist before LoadInformation writes their texts.
            InitializeComponent();
            LoadInformation();
        }

        /// <summary>
        /// The version of the program's assembly ("3.0.0.0").
        /// </summary>
        private static string ProgramVersion
        {
            // The assembly version has four parts, and ToString gives all four, as in the example
            // above.
            get { return typeof(AboutView).Assembly.GetName().Version.ToString(); }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            productLabel = new Label();
            productLabel.Dock = DockStyle.Top;
            productLabel.Height = 30;
            productLabel.Font = new Font(this.Font.FontFamily, 14F, FontStyle.Bold);
            productLabel.TextAlign = ContentAlignment.MiddleLeft;

            versionLabel = new Label();
            versionLabel.Dock = DockStyle.Top;
            versionLabel.Height = 24;
            versionLabel.TextAlign = ContentAlignment.MiddleLeft;

            detailsTextBox = new TextBox();
            detailsTextBox.Multiline = true;
            detailsTextBox.ReadOnly = true;
            detailsTextBox.ScrollBars = ScrollBars.Vertical;
            detailsTextBox.Dock = DockStyle.Fill;

            closeButton = DialogLayout.CreateButton("OK", new EventHandler(closeButton_Click));
            FlowLayoutPanel buttonPanel = DialogLayout.CreateButtonPanel(closeButton);

            this.Controls.Add(detailsTextBox);
            this.Controls.Add(versionLabel);
            this.Controls.Add(productLabel);
            this.Controls.Add(buttonPanel);
            this.AcceptButton = closeButton;
            this.CancelButton = closeButton;
            this.ActiveControl = closeButton;
            this.Padding = new Padding(8);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(420, 260);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void LoadInformation()
        {
            ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
            // the names come from this program's assembly, not from the process that hosts it
            string productName = applicationModel.ApplicationName;
            // CompanyName is read from the version resource of the assembly's file on disk.
            string companyName = FileVersionInfo.GetVersionInfo(typeof(AboutView).Assembly.Location).CompanyName;
            this.Text = "About " + productName;
            productLabel.Text = productName;
            versionLabel.Text = "Version " + ProgramVersion;

            string details = companyName + Environment.NewLine
                + Environment.NewLine
                + "Languages: " + applicationModel.LanguageVersion + Environment.NewLine
                + "Device configurations: " + applicationModel.ConfigurationsVersion + Environment.NewLine
                + "Field trial configurations: " + applicationModel.FieldTrialConfigurationsVersion + Environment.NewLine;

            // Null when no boiler is known, which shows the no-boiler text from the language
            // dictionary instead.
            IBoilerIdentifier boilerIdentifier = modelCache.BoilerIdentifier;
            details += Environment.NewLine;
            if (boilerIdentifier != null)
            {
                details += boilerIdentifier.BoilerName + Environment.NewLine;
                try
                {
                    // Both lines are built before anything is added, so if either version text
                    // throws, neither version line appears, while the boiler name stays.
                    details += GetVersionLine("Software: ", boilerIdentifier.GetSoftwareVersionText())
                        + GetVersionLine("Parameters: ", boilerIdentifier.GetParameterVersionText());
                }
                catch (Exception)
                {
                    // a boiler without identification data has no version texts
                }
            }
            else
            {
                details += languageDictionary.GetText(DICTIONARY_TAG.TEXT_NO_BOILER_CONNECTED) + Environment.NewLine;
            }
            detailsTextBox.Text = details;
        }

        private static string GetVersionLine(string name, string version)
        {
            // A missing version drops its whole line: GetVersionLine("Software: ", "") gives an
            // empty string, while a version of 2.1 gives "Software: 2.1" and a line break.
            return string.IsNullOrEmpty(version) ? string.Empty : name + version + Environment.NewLine;
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
