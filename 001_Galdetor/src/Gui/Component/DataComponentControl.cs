using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Galdetor.Configuration;
using Galdetor.Data;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Gui.Component
{
    /// <summary>
    /// Class DataComponentControl
    /// Control for viewing and editing a data value
    /// </summary>
    public class DataComponentControl : UserControl, IModelListener
    {
        /*
         * Attrs and getters/setters
         */
        private int pageNr;
        private bool colorSensitive;
        private bool editable;
        private LanguageDictionary languageDictionary;
        
        /*
         * Gui components
         */
        private TableLayoutPanel layoutPanel;
        private Label descriptionLabel;
        private Label codeLabel;
        private Panel valueTextPanel;
        private Label valueLabel;

        /*
         * Reference
         */
        IModelCache modelCache;
        DataCollectionItem dataCollectionItem;
        
        /// <summary>
        /// Constructor, creates the gui components of a data component control
        /// </summary>
        /// <param name="modelCache">model cache used for user level changes</param>
        /// <param name="dataCollectionItem">data collection item holding the value and its configuration information</param>
        /// <param name="pageNr">the page nr of the parent tab page control, to know the container</param>
        /// <param name="colorSensitive">controls if the control should adjust its color to current value within/outside limits</param>
        /// <param name="editable">controls if a click in the control should invoke an value edit dialog</param>
        /// <param name="languageDictionary">language engine for translations</param>
        public DataComponentControl(IModelCache modelCache, DataCollectionItem dataCollectionItem, int pageNr, 
            bool colorSensitive, bool editable, LanguageDictionary languageDictionary)
        {
            //initialize attributes
            this.modelCache = modelCache;
            this.pageNr = pageNr;
            this.editable = editable;
            this.colorSensitive = colorSensitive;
            this.dataCollectionItem = dataCollectionItem;
            this.languageDictionary = languageDictionary;

            //create gui components
            Initialize(dataCollectionItem.ConfigurationItem);
            
            //register for user level changes
            this.modelCache.RegisterModelListener(this, ModelIdentifier.APPLICATION);           
        }

        /// <summary>
        /// Method Initialize
        /// Create and initialize the data component custom control
        /// </summary>
        /// <param name="configurationItem">configuration item holding component configuration information</param>
        private void Initialize(ConfigurationItem configurationItem)
        {
            codeLabel = new Label();
            descriptionLabel = new Label();
            layoutPanel = new TableLayoutPanel();
            // Layout is suspended while children and column styles are set, so the table is laid
            // out once when resumed below.
            layoutPanel.SuspendLayout();
            SuspendLayout();

            //CODE LABEL
            codeLabel.AutoSize = true;
            codeLabel.Dock = DockStyle.Fill;
            codeLabel.Name = "codeLabel";
            codeLabel.Text = configurationItem.Code;
            codeLabel.TextAlign = ContentAlignment.MiddleLeft;

            //DESCRIPTION LABEL
            descriptionLabel.AutoSize = true;
            descriptionLabel.Dock = DockStyle.Fill;
            descriptionLabel.Name = "descriptionLabel";
            string description = configurationItem.Name;
            // Names longer than 25 characters are cut to their first 23 and given "..", so the
            // shown text is never longer than 25; a 30-character name shows as 23 characters plus
            // "..". A null name throws here.
            if (description.Length > 25)
            {
                description = description.Remove(23);
                description += "..";
            }
            descriptionLabel.Text = description;            
            descriptionLabel.TextAlign = ContentAlignment.MiddleLeft;

            //VALUE TEXT PANEL
            valueTextPanel = new Panel();
            valueTextPanel.Dock = DockStyle.Fill;
            valueTextPanel.Margin = new Padding(0);
            valueTextPanel.BorderStyle = BorderStyle.FixedSingle;
            valueTextPanel.BackColor = Color.White;

            //VALUE LABEL
            valueLabel = new Label();
            valueLabel.Dock = DockStyle.Fill;
            // The value text depends on pageNr, so the same item can show a different value on
            // each tab page.
            valueLabel.Text = dataCollectionItem.GetValueText(pageNr);
            valueTextPanel.Controls.Add(valueLabel);

            //TABLE LAYOUT PANEL
            layoutPanel.ColumnCount = 4;
            layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 15));
            layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
            layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
            layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 5));
            layoutPanel.Controls.Add(this.codeLabel, 0, 0);
            layoutPanel.Controls.Add(this.descriptionLabel, 1, 0);
            layoutPanel.Controls.Add(this.valueTextPanel, 2, 0);
            layoutPanel.Dock = DockStyle.Fill;
            layoutPanel.Location = new System.Drawing.Point(0, 0);
            layoutPanel.Name = "layoutPanel";
            layoutPanel.RowCount = 1;
            layoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            layoutPanel.TabIndex = 3;

            //CONTAINING TABLE LAYOUT PANEL
            Margin = new Padding(1);
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Docked to the top so rows stack downward when several controls share a container.
            Dock = DockStyle.Top;
            Controls.Add(this.layoutPanel);
            Name = "Test";
            Size = new Size(388, 18);
            layoutPanel.ResumeLayout(false);
            layoutPanel.PerformLayout();
            ResumeLayout(false);
            
            //EVENTS
            if (editable)
            {
                //add the mouse cursor listeners
                valueTextPanel.Cursor = Cursors.Hand;
                valueLabel.Cursor = Cursors.Hand;
                //add value edit handlers
                EventHandler valueEditHandler = new EventHandler(valueTextPanel_Click);
                valueTextPanel.Click += valueEditHandler;
                valueLabel.Click += valueEditHandler;               
            }
            // Colour and visibility are set after all children exist, since both touch
            // valueTextPanel and the control itself.
            this.UpdateColor();
            this.UpdateByUserLevel();
        }

        /// <summary>
        /// Method OnValueChanged
        /// Called from owner object in order to update the contained label text
        /// </summary>
        public void OnValueChanged()
        {
            // Called both from the owner and after an accepted edit; the text and colour are
            // refreshed together so the red marking always matches the shown value.
            this.valueLabel.Text = dataCollectionItem.GetValueText(pageNr);          
            this.UpdateColor();
        }

        /// <summary>
        /// Update the color of the control depending on users settings and if the value
        /// is adjusted or not
        /// </summary>
        private void UpdateColor()
        {
            // Red is used only when colour sensitivity is on and the value is outside its limits;
            // otherwise white marks an editable field and the system control colour a read-only
            // one.
            if (this.colorSensitive && !this.dataCollectionItem.IsValueWithinLimits(pageNr))
            {
                this.valueTextPanel.BackColor = Color.Red;
            }
            else
            {
                if (editable)
                {                 
                    this.valueTextPanel.BackColor = Color.White;
                }
                else
                {
                    this.valueTextPanel.BackColor = SystemColors.Control;
                }
            }
        }

        /*
         * Private methods for event handling
         */
        private void valueTextPanel_Click(object sender, EventArgs eventArgs)
        {
            //Open the data collection item editor for editing this data collection item
            DataCollectionItemEditor dataCollectionItemEditor = new DataCollectionItemEditor(dataCollectionItem, this.languageDictionary);
            // The value is reread only when the dialog ends with OK; a cancelled edit leaves the
            // shown text and colour unchanged.
            if (dataCollectionItemEditor.ShowDialog() == DialogResult.OK)
            {
                this.OnValueChanged();
            }
        }

        /*
         * Event handler function
         */
        public void OnModelChangeEvent(ModelIdentifier modelIdentifier)
        {
            // Only APPLICATION changes matter here, since the user level lives in the application
            // model.
            if (ModelIdentifier.APPLICATION.Equals(modelIdentifier) && !this.IsDisposed)
            {
                this.UpdateByUserLevel();
            }
        }

        private void UpdateByUserLevel()
        {
            ApplicationModel model = modelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;
            // The row is shown when its required level is at or below the current user level;
            // equal levels count as allowed. A model that is not an ApplicationModel makes this
            // throw.
            if (dataCollectionItem.UserLevel <= model.UserLevel)
            {
                Visible = true;
            }
            else
            {
                Visible = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The row no longer follows the user level once its page is gone.
            if (disposing)
            {
                this.modelCache.UnregisterModelListener(this, ModelIdentifier.APPLICATION);
            }
            base.Dispose(disposing);
        }
    }
}
