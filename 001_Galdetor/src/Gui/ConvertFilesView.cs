/*
 * The view starts its BackgroundWorker once it is shown and passes it the file names, and
 * DataBinaryFileConverter runs on the worker thread with the worker itself. Progress reports come
 * back on the UI thread, where the percentage moves the bar and any LogMessage carried as user
 * state is added to the text box. When the worker completes, an error is added as a line of text,
 * the bar is filled and the button turns into Close. The closeRequested flag connects the two ways
 * out: OnFormClosing sets it while the worker is busy, and completion reads it to close the
 * window.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Galdetor.Framework;
using Galdetor.Framework.Log;
using Galdetor.Gui.Component;
using Galdetor.Language;

namespace Galdetor.Gui
{
    /// <summary>
    /// Converts binary data files and old log files to the program's XML data files, in the
    /// background, showing the progress and what happened to each file. Cancel stops after the
    /// file at hand; when all are done the button closes the view.
    /// </summary>
    public class ConvertFilesView : Form
    {
        private LanguageDictionary languageDictionary;
        private string[] fileNames;
        private BackgroundWorker worker;
        /// <summary>
        /// Set only when the window was asked to close during a conversion, so that completion
        /// closes it instead of leaving it open.
        /// </summary>
        private bool closeRequested;
        private ProgressBar progressBar;
        private TextBox messageTextBox;
        private Button closeButton;

        public ConvertFilesView(LanguageDictionary languageDictionary, string[] fileNames)
        {
            this.languageDictionary = languageDictionary;
            this.fileNames = fileNames;

            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            progressBar = new ProgressBar();
            progressBar.Dock = DockStyle.Top;
            progressBar.Height = 22;
            progressBar.Minimum = 0;
            progressBar.Maximum = 100;

            messageTextBox = new TextBox();
            messageTextBox.Multiline = true;
            messageTextBox.ReadOnly = true;
            messageTextBox.WordWrap = false;
            messageTextBox.ScrollBars = ScrollBars.Both;
            messageTextBox.Dock = DockStyle.Fill;

            closeButton = DialogLayout.CreateButton("Cancel", new EventHandler(closeButton_Click));
            FlowLayoutPanel buttonPanel = DialogLayout.CreateButtonPanel(closeButton);

            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            this.Controls.Add(messageTextBox);
            this.Controls.Add(progressBar);
            this.Controls.Add(buttonPanel);
            this.Text = "Convert files";
            this.Padding = new Padding(6);
            this.ShowInTaskbar = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(520, 280);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The file names reach worker_DoWork as e.Argument. OnShown fires once per form, so
            // the worker is started only once.
            worker.RunWorkerAsync(fileNames);
        }

        /// <summary>
        /// Closing while converting only asks the conversion to stop; the view closes when it
        /// has.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (worker.IsBusy)
            {
                closeRequested = true;
                worker.CancelAsync();
                // Keeps the form and its controls alive while the worker may still report progress
                // to them.
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DataBinaryFileConverter converter = new DataBinaryFileConverter(ApplicationExpert.Instance.Logger);
            // An exception thrown here does not reach this thread directly; BackgroundWorker
            // delivers it to worker_RunWorkerCompleted as e.Error.
            converter.ConvertFiles((string[])e.Argument, (BackgroundWorker)sender);
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressBar.Value throws outside Minimum..Maximum, so the percentage is clamped: 120
            // becomes 100 and -5 becomes 0.
            progressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
            LogMessage logMessage = e.UserState as LogMessage;
            if (logMessage != null)
            {
                messageTextBox.AppendText(logMessage.Message + Environment.NewLine);
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // The line is built from the dictionary texts "could not convert" and "cause",
                // followed by the exception message.
                messageTextBox.AppendText(languageDictionary.GetText(DICTIONARY_TAG.TEXT_COULD_NOT_CONVERT_FILE) + " "
                    + languageDictionary.GetText(DICTIONARY_TAG.TEXT_CAUSE) + " " + e.Error.Message + Environment.NewLine);
            }
            // The bar is filled after a cancel or an error as well, so it always ends as finished.
            progressBar.Value = 100;
            closeButton.Text = "Close";
            closeButton.Enabled = true;
            // A Cancel click does not set the flag, so the view stays open with the Close button;
            // a window close that was held back closes it now.
            if (closeRequested)
            {
                this.Close();
            }
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            if (worker.IsBusy)
            {
                worker.CancelAsync();
                // The button is disabled so the cancel cannot be repeated, and
                // worker_RunWorkerCompleted enables it again as Close.
                closeButton.Enabled = false;
            }
            else
            {
                this.Close();
            }
        }
    }
}
