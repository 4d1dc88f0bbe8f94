namespace Galdetor.Gui.Component
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using Galdetor.Data;
	using Galdetor.Language;

	/// <summary>
	/// This class represents a part of the user interface used to view only one data item with a button connected to it. 
	/// It gives the user a possibillity to view one data item, and a button connected to it.
	/// </summary>
	public class ActionRowControl : UserControl
	{
		/// <summary>
		/// Index of the shown value within dataCollectionItem.
		/// </summary>
		private int rowId;
		private GuiControl guiControl;
		private TableLayoutPanel layoutPanel;
		private Label descriptionLabel;
		private TextBoxBase valueTextBox;
		private Button actionButton;
		private DataCollectionItem dataCollectionItem;

		/// <summary>
		/// Creates an instance of the <code>ActionRowControl</code> class.
		/// </summary>
		/// <param name="guiControl">The reference to the gui controller.</param>
		/// <param name="dataCollectionItem">The reference to the selected data item.</param>
		/// <param name="rowId">The index in which the displayed value can be found within the selected data item.</param>
		public ActionRowControl(GuiControl guiControl, LanguageDictionary languageDictionary, DataCollectionItem dataCollectionItem, int rowId)
		{
			this.rowId = rowId;
			this.dataCollectionItem = dataCollectionItem;
			this.guiControl = guiControl;
			Initialize(languageDictionary);
		}

		private void Initialize(LanguageDictionary languageDictionary)
		{
			descriptionLabel = new Label();
			valueTextBox = new TextBox();
			actionButton = new Button();
			layoutPanel = new TableLayoutPanel();
			layoutPanel.SuspendLayout();
			this.SuspendLayout();
			//
			//descriptionLabel
			//
			descriptionLabel.AutoSize = true;
			descriptionLabel.Dock = DockStyle.Fill;
			descriptionLabel.Name = "descriptionLabel";
			descriptionLabel.Text = dataCollectionItem.ConfigurationItem.Code + " " + dataCollectionItem.ConfigurationItem.Name;
			descriptionLabel.TextAlign = ContentAlignment.MiddleLeft;
			//
			//valueTextBox
			//
			valueTextBox.Dock = DockStyle.Left;
			valueTextBox.Name = "valueTextBox";
			valueTextBox.AutoSize = true;
			valueTextBox.ReadOnly = true;
			valueTextBox.TabStop = false;
			valueTextBox.Text = dataCollectionItem.GetValueText(rowId);
			//
			//actionButton
			//
			actionButton.AutoSize = true;
			actionButton.Dock = DockStyle.Left;
			actionButton.Name = "actionButton";
			actionButton.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_RESET);
			actionButton.TextAlign = ContentAlignment.MiddleLeft;
			actionButton.Click += new EventHandler(ActionButton_Click);
			//
			//layoutPanel
			//
			layoutPanel.RowCount = 1;
			layoutPanel.ColumnCount = 3;
			// Column shares 60, 24 and 16 percent add up to 100.
			layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60.0f));
			layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 24.0f));
			layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.0f));
			layoutPanel.Controls.Add(descriptionLabel, 0, 0);
			layoutPanel.Controls.Add(valueTextBox, 1, 0);
			layoutPanel.Controls.Add(actionButton, 2, 0);
			layoutPanel.Dock = DockStyle.Fill;
			layoutPanel.Location = new Point(0, 0);
			layoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100.0f));
			//
			//ActionRowControl
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Dock = DockStyle.Top;
			this.Controls.Add(layoutPanel);
			this.Size = new Size(280, 28);
			layoutPanel.ResumeLayout(false);
			layoutPanel.PerformLayout();
			this.ResumeLayout(false);
			this.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		}

		private void ActionButton_Click(object sender, EventArgs eventArgs)
		{
			// Resets the counter: the value is set to "0" locally, then the COUNTER model is sent
			// to the boiler.
			dataCollectionItem.SetValueText(rowId, "0");
			this.guiControl.SendBoilerData(ModelIdentifier.COUNTER, DataSource.BOILER_DATA);
		}
		/// <summary>
		/// Takes the logged in users level into account when deciding to make the buttons available or not.
		/// </summary>
		public void UpdateUserLevel(UserLevel userLevel)
		{
			// GroupNbr is the minimum user level needed to reset; 0 means the item cannot be reset
			// and no button is shown.
			int groupNbr = this.dataCollectionItem.ConfigurationItem.GroupNbr;
			if (groupNbr == 0)
			{
				this.actionButton.Visible = false;
				return;
			}
			// The level's hash code is compared as a rank: a level with hash code 2 may reset
			// groups 1 and 2, while group 3 shows a disabled button.
			if (userLevel.GetHashCode() >= groupNbr)
			{
				this.actionButton.Enabled = true;
				this.actionButton.Visible = true;
				return;
			}
			else
			{
				this.actionButton.Enabled = false;
				this.actionButton.Visible = true;
			}
		}
		/// <summary>
		/// Enables/disables the button by user choice.
		/// </summary>
		/// <param name="enable">Indicates if the user wants to enable or disable the button.</param>
		public void EnableActionButton(bool enable)
		{
			// This bypasses the level check; a later UpdateUserLevel call sets Enabled again.
			this.actionButton.Enabled = enable;
		}
	}
}
