using System;
using System.Collections.Generic;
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
    /// Base of the small views that show a few values of one model as rows under a header, with
    /// a button below that sends the model to the boiler (DF/DU, boiler configuration number,
    /// service code, auto-detection). The rows follow the model: what the boiler gives back after
    /// a Send is shown.
    /// </summary>
    public abstract class RowControlsView : DataView, IModelListener
    {
        protected GuiControl guiControl;
        protected LanguageDictionary languageDictionary;
        protected ModelIdentifier modelIdentifier;
        protected Label headerLabel;
        protected TableLayoutPanel rowPanel;
        protected FlowLayoutPanel buttonPanel;
        protected Button sendButton;
        protected Button closeButton;
        private string viewName;

        protected RowControlsView(GuiControl guiControl, LanguageDictionary languageDictionary, ModelIdentifier modelIdentifier, string viewName, string sendText)
        {
            this.guiControl = guiControl;
            this.languageDictionary = languageDictionary;
            this.modelIdentifier = modelIdentifier;
            this.viewName = viewName;

            InitializeComponent(sendText);
            guiControl.DisableLoadingIcon();
            ApplicationExpert.Instance.ModelCache.RegisterModelListener(this, modelIdentifier);
        }

        private void InitializeComponent(string sendText)
        {
            this.SuspendLayout();

            headerLabel = new Label();
            headerLabel.Dock = DockStyle.Top;
            headerLabel.AutoSize = false;
            headerLabel.Height = 44;
            headerLabel.Padding = new Padding(6, 4, 6, 4);
            headerLabel.TextAlign = ContentAlignment.MiddleLeft;

            rowPanel = new TableLayoutPanel();
            rowPanel.Dock = DockStyle.Fill;
            rowPanel.ColumnCount = 1;
            rowPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100.0f));
            rowPanel.GrowStyle = TableLayoutPanelGrowStyle.AddRows;
            rowPanel.AutoScroll = true;

            sendButton = DialogLayout.CreateButton(sendText, new EventHandler(sendButton_Click));
            closeButton = DialogLayout.CreateButton("Close", new EventHandler(closeButton_Click));
            buttonPanel = DialogLayout.CreateButtonPanel(closeButton, sendButton);

            this.Controls.Add(rowPanel);
            this.Controls.Add(buttonPanel);
            this.Controls.Add(headerLabel);
            this.ClientSize = new Size(460, 260);
            this.MinimumSize = new Size(320, 200);
            this.Text = viewName;

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The text above the rows.
        /// </summary>
        public string Header
        {
            get { return headerLabel.Text; }
            set { headerLabel.Text = value; }
        }

        /// <summary>
        /// Replaces the rows; without rows there is nothing to send.
        /// </summary>
        public void SetRowControls(List<DataComponentControl> rowControls)
        {
            rowPanel.SuspendLayout();
            List<Control> oldControls = new List<Control>();
            foreach (Control control in rowPanel.Controls)
            {
                oldControls.Add(control);
            }
            rowPanel.Controls.Clear();
            foreach (Control control in oldControls)
            {
                control.Dispose();
            }
            if (rowControls != null)
            {
                foreach (DataComponentControl rowControl in rowControls)
                {
                    rowPanel.Controls.Add(rowControl);
                }
            }
            rowPanel.ResumeLayout();
            sendButton.Enabled = rowPanel.Controls.Count > 0;
        }

        public override void SetControls(IModelCache modelCache, DeviceIdentifier currentDevice)
        {
            string currentDeviceName = modelCache != null ? ((ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION)).CurrentDeviceName : null;
            this.Text = string.IsNullOrEmpty(currentDeviceName) ? viewName : viewName + " " + currentDeviceName;
        }

        /// <summary>
        /// Sends the model, as the rows have changed it, to the boiler.
        /// </summary>
        protected virtual void sendButton_Click(object sender, EventArgs e)
        {
            guiControl.SendBoilerData(modelIdentifier, DataSource.BOILER);
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The model comes from the thread that talks to the boiler: the rows are made again from
        /// it on the thread of the view, as the view manager fills the view.
        /// </summary>
        public void OnModelChangeEvent(ModelIdentifier changedModelIdentifier)
        {
            if (IsDisposed || !IsHandleCreated)
            {
                return;
            }
            BeginInvoke(new MethodInvoker(delegate
            {
                if (!IsDisposed)
                {
                    ApplicationModel applicationModel = (ApplicationModel)ApplicationExpert.Instance.ModelCache.GetModel(ModelIdentifier.APPLICATION);
                    guiControl.ViewManager.GetDataView(modelIdentifier, applicationModel.CurrentDevice);
                }
            }));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ApplicationExpert.Instance.ModelCache.UnregisterModelListener(this, modelIdentifier);
            }
            base.Dispose(disposing);
        }
    }
}
