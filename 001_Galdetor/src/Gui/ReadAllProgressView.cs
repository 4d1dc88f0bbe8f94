/*
 * Reads a fixed list of boiler models one at a time, each request waiting for its answer before
 * the next is sent. When the form is first shown, the list is cut down to the models the user has
 * access to. The form then subscribes to the boiler data and boiler error events of the
 * application control, and ReadNext starts the chain. Each answer for the model being read marks
 * its line and calls ReadNext again, until the list is done or cancelled. Finish unsubscribes and
 * turns the button into Close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Gui
{
    /// <summary>
    /// Reads all models of the boiler that its configuration has and the user may see, one after
    /// another: identification, parameters, errors, failures and counters. Each model read opens
    /// in its view; the list here tells how far the reading is and what failed.
    /// </summary>
    public class ReadAllProgressView : Form
    {
        private static readonly ModelIdentifier[] ModelsToRead = new ModelIdentifier[] {
            ModelIdentifier.IDENTIFICATION,
            ModelIdentifier.PARAMETER,
            ModelIdentifier.ERROR,
            ModelIdentifier.FAILURE,
            ModelIdentifier.COUNTER };

        private LanguageDictionary languageDictionary;
        private ApplicationControl applicationControl;
        private IModelCache modelCache;
        private List<ModelIdentifier> models = new List<ModelIdentifier>();
        /// <summary>
        /// Index into models of the request under way: -1 before the first request, and equal to
        /// models.Count once every model has been asked.
        /// </summary>
        private int current = -1;
        private bool cancelled;

        private ProgressBar progressBar;
        private ListBox resultListBox;
        private Button closeButton;

        public ReadAllProgressView(LanguageDictionary languageDictionary, Form owner)
        {
            this.languageDictionary = languageDictionary;
            this.applicationControl = ApplicationExpert.Instance.ApplicationControl;
            this.modelCache = ApplicationExpert.Instance.ModelCache;
            if (owner != null)
            {
                this.Owner = owner;
            }
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            progressBar = new ProgressBar();
            progressBar.Dock = DockStyle.Top;
            progressBar.Height = 22;

            resultListBox = new ListBox();
            resultListBox.Dock = DockStyle.Fill;
            resultListBox.IntegralHeight = false;

            closeButton = DialogLayout.CreateButton("Cancel", new EventHandler(closeButton_Click));
            FlowLayoutPanel buttonPanel = DialogLayout.CreateButtonPanel(closeButton);

            this.Controls.Add(resultListBox);
            this.Controls.Add(progressBar);
            this.Controls.Add(buttonPanel);
            this.Padding = new Padding(6);
            this.ClientSize = new Size(360, 220);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Text = "Read all";
            this.Shown += new EventHandler(ReadAllProgressView_Shown);
            this.FormClosed += new FormClosedEventHandler(ReadAllProgressView_FormClosed);

            this.ResumeLayout(false);
        }

        private void ReadAllProgressView_Shown(object sender, EventArgs e)
        {
            foreach (ModelIdentifier modelIdentifier in ModelsToRead)
            {
                if (GenericTabbedView.HasAccess(modelCache, modelIdentifier))
                {
                    models.Add(modelIdentifier);
                }
            }
            // The maximum is at least 1, so the bar has a range even with no models. With three
            // models, for example, the bar shows 0, 1 and 2 while reading and 3 at the end.
            progressBar.Maximum = Math.Max(1, models.Count);
            applicationControl.BoilerDataReceived += new BoilerEventHandler(applicationControl_BoilerDataReceived);
            applicationControl.BoilerError += new BoilerEventHandler(applicationControl_BoilerError);
            ReadNext();
        }

        /// <summary>
        /// Asks the boiler for the next model; the answer comes as BoilerDataReceived or
        /// BoilerError, and the main window shows it in its view.
        /// </summary>
        private void ReadNext()
        {
            current++;
            progressBar.Value = Math.Min(progressBar.Maximum, current);
            if (cancelled || current >= models.Count)
            {
                Finish();
                return;
            }
            ModelIdentifier modelIdentifier = models[current];
            resultListBox.Items.Add(languageDictionary.GetText(modelIdentifier) + " ...");
            // When the request cannot be sent, its line is marked failed at once and the next
            // model is asked directly, with no event to wait for.
            if (!applicationControl.GetBoilerDataAsync(modelIdentifier, true, UserAction.SHOW_DATA))
            {
                SetResult(false);
                ReadNext();
            }
        }

        private void SetResult(bool success)
        {
            // Replaces the last line, which is the " ..." line ReadNext added for models[current].
            resultListBox.Items[resultListBox.Items.Count - 1] = languageDictionary.GetText(models[current]) + ": "
                + (success ? "OK" : languageDictionary.GetText(DICTIONARY_TAG.TEXT_NOT_AVAILABLE));
        }

        private void Finish()
        {
            Unsubscribe();
            if (models.Count == 0)
            {
                resultListBox.Items.Add(languageDictionary.GetText(DICTIONARY_TAG.TEXT_NOT_AVAILABLE));
            }
            closeButton.Text = "Close";
        }

        private void applicationControl_BoilerDataReceived(object sender, BoilerEventArgs e)
        {
            if (IsCurrent(e))
            {
                SetResult(true);
                ReadNext();
            }
        }

        private void applicationControl_BoilerError(object sender, BoilerEventArgs e)
        {
            if (IsCurrent(e))
            {
                SetResult(false);
                ReadNext();
            }
        }

        private bool IsCurrent(BoilerEventArgs e)
        {
            // Drops answers for any model other than the one being read, and any that arrive after
            // the form is disposed or the list is done.
            return !IsDisposed && current >= 0 && current < models.Count && models[current].Equals(e.ModelIdentifier);
        }

        private void Unsubscribe()
        {
            applicationControl.BoilerDataReceived -= new BoilerEventHandler(applicationControl_BoilerDataReceived);
            applicationControl.BoilerError -= new BoilerEventHandler(applicationControl_BoilerError);
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            // While reading, the first click stops the chain. Finish unsubscribes, so the answer
            // to the request under way no longer reaches this form and its line keeps " ...". Once
            // the read is finished or cancelled, the click closes the form.
            if (current < models.Count && !cancelled)
            {
                // The request under way still ends in its view; no further model is read.
                cancelled = true;
                Finish();
            }
            else
            {
                this.Close();
            }
        }

        private void ReadAllProgressView_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Also covers closing the form during a read without pressing the button first.
            Unsubscribe();
        }
    }
}
