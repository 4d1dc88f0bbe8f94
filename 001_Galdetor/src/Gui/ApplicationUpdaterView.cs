using System;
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
    /// configurations and languages (ApplicationUpdater), shows what it found with its question
    /// and, on Install, installs all of it. A quiet check (the daily one at start) stays hidden unless
    /// it finds something; when it fails it only writes the log, and the program goes on.
    /// </summary>
    public class ApplicationUpdaterView : Form
    {
        private LanguageDictionary languageDictionary;
        private ApplicationUpdater applicationUpdater;
        private bool quiet;
        private bool busy;
        private Label messageLabel;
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
            messageLabel.Dock = DockStyle.Fill;
            messageLabel.Padding = new Padding(2);

            closeButton = DialogLayout.CreateButton("Close", new EventHandler(closeButton_Click));
            installButton = DialogLayout.CreateButton("Install", new EventHandler(installButton_Click));
            installButton.Enabled = false;
            FlowLayoutPanel buttonPanel = DialogLayout.CreateButtonPanel(closeButton, installButton);

            this.Controls.Add(messageLabel);
            this.Controls.Add(buttonPanel);
            this.Text = "Check for updates";
            this.Padding = new Padding(6);
            this.ShowInTaskbar = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(460, 160);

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
            installButton.Enabled = false;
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
            messageLabel.Text = e.Message;
            SetBusy(false);
            installButton.Enabled = true;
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
        /// The installer replaces the program, so the program closes while it runs. The job is
        /// not cancelled on closing: its thread starts the installer, and the process ends once
        /// that thread has ended.
        /// </summary>
        private void applicationUpdater_StartingInstaller(object sender, MessageEventArgs e)
        {
            if (!busy)
                return;
            busy = false;
            messageLabel.Text = "Starting the installer. Galdetor closes so that it can be updated.";
            Application.Exit();
        }

        private void applicationUpdater_UpdateFinished(object sender, MessageEventArgs e)
        {
            if (!busy)
                return;
            SetBusy(false);
            messageLabel.Text = "The updates are installed. They are used from the next start of Galdetor.";
        }

        private void applicationUpdater_Error(object sender, MessageEventArgs e)
        {
            if (!busy)
                return;
            SetBusy(false);
            messageLabel.Text = "Installing the updates failed." + Environment.NewLine + e.Message;
        }

        private void applicationUpdater_Cancelled(object sender, MessageEventArgs e)
        {
            SetBusy(false);
            messageLabel.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_CANCELLED);
        }

        private void installButton_Click(object sender, EventArgs e)
        {
            SetBusy(true);
            applicationUpdater.StartUpdate();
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
    }
}
