using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Galdetor.Framework;
using Galdetor.Language;
using Galdetor.Model;
using Galdetor.Update;

namespace Galdetor.Gui
{
    /// <summary>
    /// Checks the update server for a newer program, device configurations, field-trial
    /// configurations and languages (ApplicationUpdater), lists what it found and installs the
    /// updates the user leaves ticked. A quiet check (the daily one at start) stays hidden unless
    /// it finds something; when it fails it only writes the log, and the program goes on.
    /// </summary>
    public class ApplicationUpdaterView : Form
    {
        private LanguageDictionary languageDictionary;
        private ApplicationUpdater applicationUpdater;
        private bool quiet;
        private bool busy;
        private Label messageLabel;
        private CheckedListBox updatesListBox;
        private Button checkButton;
        private Button installButton;
        private Button closeButton;

        public ApplicationUpdaterView(LanguageDictionary languageDictionary, ApplicationModel applicationModel, Form ownerForm)
        {
            this.languageDictionary = languageDictionary;

            InitializeComponent();
            if (ownerForm != null)
            {
                this.Owner = ownerForm;
            }

            // The updater hands its events to this view's thread, which needs the window handle,
            // also for a quiet check that never shows the view.
            CreateHandle();
            applicationUpdater = new ApplicationUpdater(languageDictionary, applicationModel, this);
            applicationUpdater.UpdateAvailable += new ApplicationUpdaterEventHandler(applicationUpdater_UpdateAvailable);
            applicationUpdater.UpdateNotAvailable += new ApplicationUpdaterEventHandler(applicationUpdater_UpdateNotAvailable);
            applicationUpdater.Downloading += new ApplicationUpdaterEventHandler(applicationUpdater_Downloading);
            applicationUpdater.StartingInstaller += new ApplicationUpdaterEventHandler(applicationUpdater_StartingInstaller);
            applicationUpdater.UpdateFinished += new ApplicationUpdaterEventHandler(applicationUpdater_UpdateFinished);
            applicationUpdater.Error += new ApplicationUpdaterEventHandler(applicationUpdater_Error);
            applicationUpdater.Cancelled += new ApplicationUpdaterEventHandler(applicationUpdater_Cancelled);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            messageLabel = new Label();
            messageLabel.Dock = DockStyle.Top;
            messageLabel.Height = 72;
            messageLabel.Padding = new Padding(2);

            updatesListBox = new CheckedListBox();
            updatesListBox.Dock = DockStyle.Fill;
            updatesListBox.IntegralHeight = false;
            updatesListBox.CheckOnClick = true;
            updatesListBox.ItemCheck += new ItemCheckEventHandler(updatesListBox_ItemCheck);

            closeButton = new Button();
            closeButton.AutoSize = true;
            closeButton.Text = "Close";
            closeButton.Click += new EventHandler(closeButton_Click);
            installButton = new Button();
            installButton.AutoSize = true;
            installButton.Text = "Install";
            installButton.Enabled = false;
            installButton.Click += new EventHandler(installButton_Click);
            checkButton = new Button();
            checkButton.AutoSize = true;
            checkButton.Text = "Check again";
            checkButton.Click += new EventHandler(checkButton_Click);
            FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            buttonPanel.Height = 36;
            buttonPanel.Padding = new Padding(4);
            buttonPanel.Controls.Add(closeButton);
            buttonPanel.Controls.Add(installButton);
            buttonPanel.Controls.Add(checkButton);

            this.Controls.Add(updatesListBox);
            this.Controls.Add(messageLabel);
            this.Controls.Add(buttonPanel);
            this.Text = "Check for updates";
            this.Padding = new Padding(6);
            this.ShowInTaskbar = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(460, 260);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Asks the server for newer versions. A quiet check shows the view only when it finds an
        /// update; otherwise the view closes by itself.
        /// </summary>
        public void CheckUpdates(bool quiet)
        {
            this.quiet = quiet;
            updatesListBox.Items.Clear();
            messageLabel.Text = "Checking for updates...";
            SetBusy(true);
            applicationUpdater.StartCheck();
        }

        /// <summary>
        /// Closing while the updater works stops it first. The events of a job, all raised while
        /// the view is busy, are dropped once it was cancelled: the aborted thread may still send
        /// one.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (busy)
            {
                applicationUpdater.Cancel();
            }
            base.OnFormClosing(e);
        }

        private void SetBusy(bool busy)
        {
            this.busy = busy;
            this.UseWaitCursor = busy;
            checkButton.Enabled = !busy;
            updatesListBox.Enabled = !busy;
            installButton.Enabled = !busy && 0 < updatesListBox.CheckedItems.Count;
            closeButton.Text = busy ? "Cancel" : "Close";
        }

        /// <summary>
        /// Ends a quiet check that has nothing to show.
        /// </summary>
        private void CloseQuietView()
        {
            if (!this.Visible)
            {
                this.Dispose();
            }
        }

        private void applicationUpdater_UpdateAvailable(object sender, MessageEventArgs e)
        {
            if (!busy)
                return;
            updatesListBox.Items.Clear();
            foreach (ContentUpdater updater in applicationUpdater.AvailableUpdaters)
            {
                updatesListBox.Items.Add(new UpdateItem(updater, GetContentText(updater.Name)), true);
            }
            messageLabel.Text = e.Message;
            SetBusy(false);
            if (!this.Visible)
            {
                this.Show();
            }
        }

        /// <summary>
        /// No message: nothing newer was found. A message: the check failed, and it says why.
        /// </summary>
        private void applicationUpdater_UpdateNotAvailable(object sender, MessageEventArgs e)
        {
            if (!busy)
                return;
            SetBusy(false);
            if (e.Message == null)
            {
                messageLabel.Text = "No updates are available: the program, configurations and languages are up to date.";
            }
            else
            {
                string failedText = languageDictionary.GetText(DICTIONARY_TAG.TEXT_REQUEST_UPDATE_FAILED);
                messageLabel.Text = e.Message.StartsWith(failedText) ? e.Message : failedText + Environment.NewLine + e.Message;
                if (quiet && ApplicationExpert.Instance.Logger != null)
                {
                    ApplicationExpert.Instance.Logger.Warning("Update check: " + messageLabel.Text.Replace(Environment.NewLine, " "));
                }
            }
            if (quiet)
            {
                CloseQuietView();
            }
        }

        private void applicationUpdater_Downloading(object sender, MessageEventArgs e)
        {
            if (!busy)
                return;
            messageLabel.Text = "Downloading the updates...";
        }

        /// <summary>
        /// The installer replaces the program, so the program closes while it runs.
        /// </summary>
        private void applicationUpdater_StartingInstaller(object sender, MessageEventArgs e)
        {
            if (!busy)
                return;
            messageLabel.Text = "Starting the installer. Galdetor closes so that it can be updated.";
            Application.Exit();
        }

        private void applicationUpdater_UpdateFinished(object sender, MessageEventArgs e)
        {
            if (!busy)
                return;
            SetBusy(false);
            messageLabel.Text = "The updates are installed. They are used from the next start of Galdetor.";
            updatesListBox.Items.Clear();
            installButton.Enabled = false;
        }

        private void applicationUpdater_Error(object sender, MessageEventArgs e)
        {
            if (!busy)
                return;
            SetBusy(false);
            messageLabel.Text = "Installing the updates failed." + Environment.NewLine + e.Message;
            installButton.Enabled = false;
        }

        private void applicationUpdater_Cancelled(object sender, MessageEventArgs e)
        {
            SetBusy(false);
            messageLabel.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_CANCELLED);
            updatesListBox.Items.Clear();
            installButton.Enabled = false;
        }

        private void updatesListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck comes before the change, so count the item's new state.
            int checkedCount = updatesListBox.CheckedItems.Count + (e.NewValue == CheckState.Checked ? 1 : 0)
                - (e.CurrentValue == CheckState.Checked ? 1 : 0);
            installButton.Enabled = !busy && 0 < checkedCount;
        }

        private void checkButton_Click(object sender, EventArgs e)
        {
            CheckUpdates(false);
        }

        private void installButton_Click(object sender, EventArgs e)
        {
            List<ContentUpdater> pickedUpdaters = new List<ContentUpdater>();
            foreach (UpdateItem item in updatesListBox.CheckedItems)
            {
                pickedUpdaters.Add(item.Updater);
            }
            SetBusy(true);
            applicationUpdater.StartUpdate(pickedUpdaters);
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            if (busy)
            {
                applicationUpdater.Cancel();
            }
            else
            {
                this.Close();
            }
        }

        private string GetContentText(string contentName)
        {
            switch (contentName)
            {
                case FilesUpdater.DeviceConfigurations:
                    return "Device configurations";
                case FilesUpdater.FieldTrialConfigurations:
                    return "Field-trial configurations";
                case FilesUpdater.Languages:
                    return "Languages";
                default:
                    return contentName;
            }
        }

        /// <summary>
        /// One line of the list: what is updated, from which version to which.
        /// </summary>
        private class UpdateItem
        {
            private readonly string text;

            public UpdateItem(ContentUpdater updater, string contentText)
            {
                this.Updater = updater;
                this.text = string.Format("{0}: version {1} (installed: {2})", contentText, updater.LatestVersion, updater.InstalledVersion);
            }

            public ContentUpdater Updater { get; private set; }

            public override string ToString()
            {
                return text;
            }
        }
    }
}
