/*
 * Lets the user switch user level by password. On OK the entered text is checked against the level
 * passwords held in the application model. On a match, that level is written into the model, the
 * model is handed back to the cache as changed, the application settings are saved and the form
 * closes. On no match the form stays open with an error and an empty box. The label at the top
 * shows the level in force when the form opens.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Gui
{
    /// <summary>
    /// Changes the user level: the password entered selects the level it belongs to. A password
    /// of no level leaves the level as it was. A new level is stored in the application model,
    /// whose listeners then show the tabs, rows and menus of that level, and saved with the
    /// settings.
    /// </summary>
    public class LoginView : Form
    {
        private LanguageDictionary languageDictionary;
        private IModelCache modelCache;
        private Label levelLabel;
        private TextBox passwordTextBox;
        private Label errorLabel;
        private Button okButton;
        private Button cancelButton;

        public LoginView(LanguageDictionary languageDictionary, IModelCache modelCache)
        {
            this.languageDictionary = languageDictionary;
            this.modelCache = modelCache;

            InitializeComponent();
            UpdateLevelLabel();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            levelLabel = new Label();
            levelLabel.Dock = DockStyle.Fill;
            levelLabel.TextAlign = ContentAlignment.MiddleLeft;

            Label passwordLabel = new Label();
            passwordLabel.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_PASSWORD);
            passwordLabel.Dock = DockStyle.Fill;
            passwordLabel.TextAlign = ContentAlignment.MiddleLeft;

            passwordTextBox = new TextBox();
            passwordTextBox.UseSystemPasswordChar = true;
            passwordTextBox.Dock = DockStyle.Fill;

            errorLabel = new Label();
            errorLabel.Dock = DockStyle.Fill;
            errorLabel.TextAlign = ContentAlignment.MiddleLeft;
            errorLabel.ForeColor = Color.Red;

            TableLayoutPanel fieldPanel = new TableLayoutPanel();
            fieldPanel.Dock = DockStyle.Fill;
            fieldPanel.ColumnCount = 2;
            fieldPanel.RowCount = 3;
            fieldPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
            fieldPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            fieldPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            fieldPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            fieldPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            fieldPanel.Controls.Add(levelLabel, 0, 0);
            fieldPanel.SetColumnSpan(levelLabel, 2);
            fieldPanel.Controls.Add(passwordLabel, 0, 1);
            fieldPanel.Controls.Add(passwordTextBox, 1, 1);
            fieldPanel.Controls.Add(errorLabel, 0, 2);
            fieldPanel.SetColumnSpan(errorLabel, 2);

            okButton = DialogLayout.CreateButton("OK", new EventHandler(okButton_Click));
            cancelButton = DialogLayout.CreateButton("Cancel", new EventHandler(cancelButton_Click));
            FlowLayoutPanel buttonPanel = DialogLayout.CreateButtonPanel(cancelButton, okButton);

            this.Controls.Add(fieldPanel);
            this.Controls.Add(buttonPanel);
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_PASSWORD);
            this.Padding = new Padding(6);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(320, 140);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The label is filled once, from the constructor, with the level the application model
        /// holds at that moment.
        /// </summary>
        private void UpdateLevelLabel()
        {
            ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
            levelLabel.Text = languageDictionary.GetText(applicationModel.UserLevel);
        }

        /// <summary>
        /// The level whose password this is, or null when it is the password of no level.
        /// </summary>
        private static UserLevel? GetUserLevel(ApplicationModel applicationModel, string password)
        {
            // An empty or null entry never matches, even for a level whose stored password is
            // empty.
            if (string.IsNullOrEmpty(password))
            {
                return null;
            }
            // The checks run from supervisor down to guest and the first match wins, so if two
            // levels share a password the one checked earlier is chosen.
            if (password == applicationModel.SupervisorPassword)
            {
                return UserLevel.SUPERVISOR;
            }
            if (password == applicationModel.FactoryPassword)
            {
                return UserLevel.FACTORY;
            }
            if (password == applicationModel.ExpertPassword)
            {
                return UserLevel.EXPERT;
            }
            if (password == applicationModel.ServicePassword)
            {
                return UserLevel.SERVICE;
            }
            if (password == applicationModel.GuestPassword)
            {
                return UserLevel.GUEST;
            }
            return null;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
            UserLevel? userLevel = GetUserLevel(applicationModel, passwordTextBox.Text);
            if (userLevel == null)
            {
                // the level stays as it was; the user may try again
                passwordTextBox.Clear();
                errorLabel.Text = "Wrong password.";
                passwordTextBox.Focus();
                return;
            }

            // The level is set on the model object taken from the cache, and ChangeModel then
            // passes that same object back to the cache. Saving comes after this, so the saved
            // settings hold the new level.
            applicationModel.UserLevel = userLevel.Value;
            ((ModelCache)modelCache).ChangeModel(applicationModel);
            ApplicationExpert.Instance.SaveApplicationSettings(DataType.SettingsStorage);
            this.Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
