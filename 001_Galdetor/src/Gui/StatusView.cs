/*
 * Lists a gateway's status reports and shows its latest message, both read from a model cache that
 * can notify from another thread. Each change event is moved onto the window's thread. There, only
 * the reports past the count already listed are appended, so a report is listed once as long as
 * the model's list only grows. OnLoad replays both models to pick up events that came before the
 * window existed. Close only hides the form, so the instance, its listener registrations and its
 * count stay alive until Dispose unregisters them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Gui
{
    /// <summary>
    /// Shows what a gateway reports while the program connects through it and reads from it:
    /// its status reports, one line each, and its last message. Abort stops waiting for the
    /// view that was asked for; the reading itself runs on.
    /// </summary>
    public class StatusView : Form, IModelListener
    {
        private LanguageDictionary languageDictionary;
        private IModelCache modelCache;
        private StatusViewController statusViewController;
        /// <summary>
        /// Number of the model's reports already in the list box, and the index where the next
        /// event starts appending. For example, with 3 shown and 5 in the model, indexes 3 and 4
        /// are added and this becomes 5.
        /// </summary>
        private int shownReports;

        private ListBox statusListBox;
        private Label messageLabel;
        private Button abortButton;
        private Button closeButton;

        public StatusView(LanguageDictionary languageDictionary, IModelCache modelCache, StatusViewController statusViewController)
        {
            this.languageDictionary = languageDictionary;
            this.modelCache = modelCache;
            this.statusViewController = statusViewController;

            InitializeComponent();

            modelCache.RegisterModelListener(this, ModelIdentifier.STATUSREPORT);
            modelCache.RegisterModelListener(this, ModelIdentifier.MESSAGE);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            statusListBox = new ListBox();
            statusListBox.Dock = DockStyle.Fill;
            statusListBox.IntegralHeight = false;

            messageLabel = new Label();
            messageLabel.Dock = DockStyle.Bottom;
            messageLabel.Height = 40;
            messageLabel.Padding = new Padding(4);
            messageLabel.TextAlign = ContentAlignment.MiddleLeft;

            abortButton = DialogLayout.CreateButton("Abort", new EventHandler(abortButton_Click));
            closeButton = DialogLayout.CreateButton("Close", new EventHandler(closeButton_Click));
            FlowLayoutPanel buttonPanel = DialogLayout.CreateButtonPanel(closeButton, abortButton);

            this.Controls.Add(statusListBox);
            this.Controls.Add(messageLabel);
            this.Controls.Add(buttonPanel);
            this.ClientSize = new Size(420, 300);
            this.ShowInTaskbar = false;
            this.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_STATUS);

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Hides the view when the reading it followed has ended.
        /// </summary>
        public void CloseView()
        {
            if (InvokeRequired)
            {
                // Runs itself again on the window's thread, because Hide must be called there.
                BeginInvoke(new MethodInvoker(CloseView));
                return;
            }
            this.Hide();
        }

        /// <summary>
        /// Reports come from the thread that talks to the gateway, so they are shown on the
        /// thread of the view.
        /// </summary>
        public void OnModelChangeEvent(ModelIdentifier modelIdentifier)
        {
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                // BeginInvoke needs a window handle, so an event that arrives before one exists is
                // dropped; OnLoad catches up later.
                if (IsHandleCreated)
                {
                    BeginInvoke(new Action<ModelIdentifier>(OnModelChangeEvent), modelIdentifier);
                }
                return;
            }
            if (ModelIdentifier.STATUSREPORT.Equals(modelIdentifier))
            {
                StatusReportModel statusReportModel = modelCache.GetModel(ModelIdentifier.STATUSREPORT) as StatusReportModel;
                if (statusReportModel != null)
                {
                    // ToArray gives a fixed array for the loop, while the gateway thread may keep
                    // adding reports.
                    StatusReport[] statusReports = statusReportModel.StatusReports.ToArray();
                    for (; shownReports < statusReports.Length; shownReports++)
                    {
                        StatusReport statusReport = statusReports[shownReports];
                        statusListBox.Items.Add(string.Format("[{0}] {1}", statusReport.StatusState, statusReport.StatusMessage));
                    }
                    if (statusListBox.Items.Count > 0)
                    {
                        statusListBox.TopIndex = statusListBox.Items.Count - 1;
                    }
                }
            }
            else if (ModelIdentifier.MESSAGE.Equals(modelIdentifier))
            {
                MessageModel messageModel = modelCache.GetModel(ModelIdentifier.MESSAGE) as MessageModel;
                // If there is no message model, the label is cleared instead of keeping an old
                // message.
                messageLabel.Text = messageModel != null ? messageModel.Message : string.Empty;
            }
        }

        /// <summary>
        /// Reports that came before the view is shown (none reach a view without a window) are
        /// listed when it is first shown.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Both models are replayed here because the handle now exists and the call runs on the
            // window's thread.
            OnModelChangeEvent(ModelIdentifier.STATUSREPORT);
            OnModelChangeEvent(ModelIdentifier.MESSAGE);
        }

        private void abortButton_Click(object sender, EventArgs e)
        {
            statusViewController.IsAborted = true;
            statusViewController.AbortStatusView();
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            CloseView();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                modelCache.UnregisterModelListener(this, ModelIdentifier.STATUSREPORT);
                modelCache.UnregisterModelListener(this, ModelIdentifier.MESSAGE);
            }
            base.Dispose(disposing);
        }
    }
}
