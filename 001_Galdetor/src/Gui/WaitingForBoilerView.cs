using System;
using System.Drawing;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Language;

namespace Galdetor.Gui
{
    /// <summary>
    /// Shown when recording is started from the command line and no boiler answers yet. It looks
    /// for the boiler on the chosen port every few seconds and closes with OK once one is found,
    /// which is then in BoilerIdentifier; Cancel gives up.
    /// </summary>
    public class WaitingForBoilerView : Form
    {
        /// <summary>
        /// Time between two searches.
        /// </summary>
        private const int SearchIntervalMilliSeconds = 2000;

        private ApplicationControl applicationControl;
        private LanguageDictionary languageDictionary;
        private IBoilerIdentifier boilerIdentifier;
        private Timer searchTimer;
        private Label messageLabel;
        private ProgressBar progressBar;
        private Button cancelButton;

        public WaitingForBoilerView(ApplicationControl applicationControl, LanguageDictionary languageDictionary)
        {
            this.applicationControl = applicationControl;
            this.languageDictionary = languageDictionary;

            InitializeComponent();
        }

        /// <summary>
        /// The boiler found; null until then.
        /// </summary>
        public IBoilerIdentifier BoilerIdentifier
        {
            get { return boilerIdentifier; }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            messageLabel = new Label();
            messageLabel.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_NO_BOILER_CONNECTED);
            messageLabel.Dock = DockStyle.Fill;
            messageLabel.TextAlign = ContentAlignment.MiddleCenter;

            progressBar = new ProgressBar();
            progressBar.Style = ProgressBarStyle.Marquee;
            progressBar.Dock = DockStyle.Bottom;
            progressBar.Height = 18;

            cancelButton = DialogLayout.CreateButton("Cancel", null);
            cancelButton.DialogResult = DialogResult.Cancel;
            FlowLayoutPanel buttonPanel = DialogLayout.CreateButtonPanel(cancelButton);

            searchTimer = new Timer();
            searchTimer.Interval = SearchIntervalMilliSeconds;
            searchTimer.Tick += new EventHandler(searchTimer_Tick);

            this.Controls.Add(messageLabel);
            this.Controls.Add(progressBar);
            this.Controls.Add(buttonPanel);
            this.CancelButton = cancelButton;
            this.Text = Application.ProductName;
            this.Padding = new Padding(8);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(340, 130);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            searchTimer.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            searchTimer.Stop();
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                searchTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The search waits for the boiler's answer while the window keeps working, so the timer
        /// is stopped meanwhile; the user may cancel in that time.
        /// </summary>
        private void searchTimer_Tick(object sender, EventArgs e)
        {
            searchTimer.Stop();
            IBoilerIdentifier found = null;
            try
            {
                found = applicationControl.DetermineBoilerIdentifierSynchrone();
            }
            catch (Exception)
            {
                // no answer on the port yet: search again
            }
            if (this.IsDisposed || this.DialogResult == DialogResult.Cancel)
            {
                return;
            }
            if (found != null)
            {
                boilerIdentifier = found;
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                searchTimer.Start();
            }
        }
    }
}
