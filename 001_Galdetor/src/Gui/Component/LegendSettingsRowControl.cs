/*
 * Shows and edits one legend entry of a sample view: a color swatch chosen by the row's position,
 * a visibility check box, move up and down buttons, a device selector and an item selector.
 * Optional items live in a pool owned by the parent ILegendSettingsView. Choosing an item takes it
 * out of that pool and returns the item held before. Choosing a device narrows the item list to
 * pool items of that device, or reverts the choice when there are none. Update rebuilds the list
 * with the event handlers detached, and setting Order refreshes the buttons and the swatch color.
 */
namespace Galdetor.Gui.Component
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using Galdetor.Configuration;
	using Galdetor.Data;
	using Galdetor.Language;
	using Galdetor.Model;
	using Galdetor.Properties;

	/// <summary>
	/// The definition of a row component class containied within a <code>LegendSettingsPanel</code>.
	/// </summary>
	/// <remarks>
	/// This class is a part of the user interface.
	/// </remarks>
	public class LegendSettingsRowControl : UserControl, ILegendSettingsRowControl
	{
		/// <summary>
		/// Array of colors for values.
		/// </summary>
		static Color[] valueColors = { Color.Tomato, Color.FromArgb(0, 128, 255), Color.FromArgb(0, 255, 255),
			Color.FromArgb(255, 128, 255), Color.White, Color.Lime, Color.Silver, Color.Yellow, Color.FromArgb(182, 182, 109),
			Color.Orange, Color.FromArgb(155, 255, 155) };
		/// <summary>
		/// Parent view that holds the shared pool of optional items and carries out row moves.
		/// </summary>
		private ILegendSettingsView legendSettingsView;
		private TableLayoutPanel layoutPanel;
		private CheckBox checkBox;
		private ComboBox comboBox;
		private Button moveDown;
		private Button moveUp;
		private ComboBox deviceIdentifierBox;
		private Panel colorPanel;
		/// <summary>
		/// Position of the row; it indexes valueColors, so it must stay between 0 and 10 for the 11
		/// colors.
		/// </summary>
		private int order;
		/// <summary>
		/// Marks the final row; the constructor and UpdateOrder read it to disable moving down.
		/// </summary>
		private bool last;
		private IModelCache modelCache;
		private BoilerStateModel boilerStateModel;
		/// <summary>
		/// Item this row held before the latest item change, which ComboBox_SelectedValueChanged
		/// returns to the pool; UpdateSelection sets it only while it is still null, and afterwards
		/// only the change handler updates it.
		/// </summary>
		private SampleViewConfigurationItem prevSelection;
		private LanguageDictionary languageDictionary;
		/// <summary>
		/// Device selected when the device box received focus; it is restored when the user picks a
		/// device that has no available items.
		/// </summary>
		private DeviceStateModel prevConfigItem;

		/// <summary>
		/// Creates an instance of the <code>LegendSettingsRowControl</code> class.
		/// </summary>
		/// <param name="legendSettingsView">The parent view.</param>
		/// <param name="selectedItem">A <code>SampleViewConfigurationItem</code> representing the selected data item.</param>
		/// <param name="order">The order number of this control.</param>
		/// <param name="last">A boolean indicating if last row control or not.</param>
		public LegendSettingsRowControl(IModelCache modelCache, ILegendSettingsView legendSettingsView,
			SampleViewConfigurationItem selectedItem, int order, bool last, LanguageDictionary languageDictionary)
		{
			this.languageDictionary = languageDictionary;
			this.modelCache = modelCache;
			this.boilerStateModel = (BoilerStateModel)modelCache.GetModel(ModelIdentifier.BOILER_STATE);
			this.order = order;
			this.last = last;
			this.legendSettingsView = legendSettingsView;
			// UpdateSelection runs before the handlers are attached, so filling the item box and
			// selecting the device at startup neither swaps pool items nor writes Visible.
			Initialize();
			UpdateSelection(selectedItem);
			comboBox.SelectedValueChanged += new EventHandler(ComboBox_SelectedValueChanged);
			deviceIdentifierBox.SelectionChangeCommitted +=new EventHandler(deviceIdentifierBox_SelectionChangeCommitted);
			deviceIdentifierBox.Enter += new EventHandler(deviceIdentifierBox_Enter);
			checkBox.Click += new EventHandler(CheckBox_Click);
			moveUp.Click += new EventHandler(moveUp_Click);
			moveDown.Click += new EventHandler(moveDown_Click);
			// The end buttons are disabled so that a move never asks for a position before the
			// first row or after the last one.
			if (order == 0)
			{
				moveUp.Enabled = false;
			}
			else if (this.last)
			{
				moveDown.Enabled = false;
			}
		}

		void deviceIdentifierBox_Enter(object sender, EventArgs e)
		{
			ComboBox deviceIdBox = sender as ComboBox;
			this.prevConfigItem = (DeviceStateModel)deviceIdBox.SelectedItem;
		}
		/// <summary>
		/// The in row order of this control.
		/// </summary>
		public int Order
		{
			get
			{
				return order;
			}
			set
			{
				order = value;
				// Refreshes the button states and the color so the swatch follows the row's new
				// position.
				UpdateOrder();
			}
		}
		private void UpdateOrder()
		{
			if (order == 0)
			{
				moveUp.Enabled = false;
				moveDown.Enabled = true;
			}
			else if (last)
			{
				moveUp.Enabled = true;
				moveDown.Enabled = false;
			}
			else
			{
				moveDown.Enabled = true;
				moveUp.Enabled = true;
			}
			colorPanel.BackColor = valueColors[order];
		}
		private void moveDown_Click(object sender, EventArgs e)
		{
			// The parent view performs the move from position order to order + 1.
			this.legendSettingsView.MoveLegendControl(order, order + 1);
		}
		private void moveUp_Click(object sender, EventArgs e)
		{
			this.legendSettingsView.MoveLegendControl(order, order - 1);
		}
		private void Initialize()
		{
			comboBox = new ComboBox();
			checkBox = new CheckBox();
			moveDown = new Button();
			moveUp = new Button();
			deviceIdentifierBox = new ComboBox();
			layoutPanel = new TableLayoutPanel();
			layoutPanel.SuspendLayout();
			this.SuspendLayout();
			//
			//checkBox
			//
			checkBox.Width = 20;
            checkBox.Appearance = System.Windows.Forms.Appearance.Normal;
            checkBox.ThreeState = false;
			//
			//comboBox
			//
			comboBox.Dock = DockStyle.Fill;
			comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			//
			// moveDown
			//
			moveDown.Width = 20;
			moveDown.Height = 20;
			moveDown.ImageAlign = ContentAlignment.MiddleCenter;
			moveDown.Image = Resources.Down;
			moveDown.Text = "";
			//
			// moveUp
			//
			moveUp.Width = 20;
			moveUp.Height = 20;
			moveUp.ImageAlign = ContentAlignment.MiddleCenter;
			moveUp.Image = Resources.Up;
			moveUp.Text = "";
			//
			// deviceIdentifierBox
			//
			deviceIdentifierBox.Dock = DockStyle.Fill;
			// Every device of the boiler state model is offered, whether or not the pool holds
			// items for it; deviceIdentifierBox_SelectionChangeCommitted checks the choice later.
			foreach (DeviceStateModel item in this.boilerStateModel.DeviceStateModels)
			{
				deviceIdentifierBox.Items.Add(item);
			}
            //
            // colorPanel
            //
            this.colorPanel = new Panel();
            this.colorPanel.BorderStyle = BorderStyle.FixedSingle;
			colorPanel.Dock = DockStyle.Fill;
            this.colorPanel.Anchor = AnchorStyles.Bottom;
			colorPanel.BackColor = valueColors[order];
			//
			//layoutPanel
			//
			layoutPanel.RowCount = 1;
			layoutPanel.ColumnCount = 6;
			// Six fixed columns hold the color, check box, up and down buttons (20 each), the
			// device box (150) and the item box (250); 4 × 20 + 150 + 250 = 480, the width given
			// to the control below.
			layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20.0f));
			layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20.0f));
			layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20.0f));
			layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20.0f));
			layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150.0f));
			layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 250.0f));
			layoutPanel.Controls.Add(colorPanel, 0, 0);
			layoutPanel.Controls.Add(checkBox, 1, 0);
			layoutPanel.Controls.Add(moveUp, 2, 0);
			layoutPanel.Controls.Add(moveDown, 3, 0);
			layoutPanel.Controls.Add(deviceIdentifierBox, 4, 0);
			layoutPanel.Controls.Add(comboBox, 5, 0);
			layoutPanel.AutoSize = true;
			layoutPanel.Dock = DockStyle.Fill;
			layoutPanel.Location = new Point(0, 0);
			layoutPanel.Name = "layoutPanel";
			layoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100.0f));
			//
			//LegendSettingsRowControl
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Dock = DockStyle.Top;
			this.Controls.Add(layoutPanel);
			this.Size = new Size(480, 28);
			layoutPanel.ResumeLayout(false);
			layoutPanel.PerformLayout();
			this.ResumeLayout(false);
            this.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		}
		private void UpdateSelection(SampleViewConfigurationItem selectedItem)
		{
			if (selectedItem != null)
			{
				if (prevSelection == null)
				{
					prevSelection = selectedItem;
				}
				// The row's own item is put first in the list, and because the box is a
				// DropDownList, setting Text then selects it.
				comboBox.Items.Insert(0, selectedItem);
				comboBox.Text = selectedItem.ToString();
				checkBox.Checked = selectedItem.Visible;
				// Devices are matched by the string form of their identifier; if none matches,
				// Find returns null and no device is selected.
				deviceIdentifierBox.SelectedItem = this.boilerStateModel.DeviceStateModels.Find(delegate(DeviceStateModel x)
					{
						return x.DeviceIdentifier.ToString().Equals(selectedItem.DeviceIdentifier.ToString());
					});
			}
		}
		
		private void ComboBox_SelectedValueChanged(object sender, EventArgs e)
		{
			ComboBox comboBox = sender as ComboBox;
			SampleViewConfigurationItems optionalItems = legendSettingsView.GetOptionalItems();
			SampleViewConfigurationItem thisSelection = comboBox.SelectedItem as SampleViewConfigurationItem;
			// This swaps with the shared pool: the new item leaves the pool and becomes visible,
			// the item held before goes back, and the parent view receives the updated pool.
			optionalItems.Remove(thisSelection);
			thisSelection.Visible = true;
			optionalItems.Add(prevSelection);
			legendSettingsView.SetOptionalItems(optionalItems);
			prevSelection = thisSelection;
		}

		/// <summary>
		/// Writes the check box state straight into the item selected in the item box.
		/// </summary>
		private void CheckBox_Click(object sender, EventArgs e)
		{
			CheckBox checkBox = sender as CheckBox;
			(comboBox.SelectedItem as SampleViewConfigurationItem).Visible = checkBox.Checked;
		}

		private void deviceIdentifierBox_SelectionChangeCommitted(object sender, EventArgs e)
		{
			SampleViewConfigurationItems optionalItems = legendSettingsView.GetOptionalItems();
			SampleViewConfigurationItems filteredSampleViewConfigurationItems = new SampleViewConfigurationItems();

			foreach (SampleViewConfigurationItem item in optionalItems)
			{
				// Keeps only pool items whose device identifier, compared as strings, matches the
				// newly chosen device.
				if (((DeviceStateModel)deviceIdentifierBox.SelectedItem).DeviceIdentifier.ToString()
					.Equals(item.DeviceIdentifier.ToString()))
				{
					filteredSampleViewConfigurationItems.Add(item);
				}
			}
			if (filteredSampleViewConfigurationItems.Count > 0)
			{
				comboBox.Items.Clear();
				foreach (SampleViewConfigurationItem item in filteredSampleViewConfigurationItems)
				{
					comboBox.Items.Add(item);
				}
				// Selecting the first match raises SelectedValueChanged, which swaps it with the
				// previously held item in the pool.
				comboBox.SelectedItem = comboBox.Items[0];
				deviceIdentifierBox.SelectedItem = this.boilerStateModel.DeviceStateModels.Find(delegate(DeviceStateModel x)
				{
					return x.DeviceIdentifier.ToString().Equals(filteredSampleViewConfigurationItems[0].DeviceIdentifier.ToString());
				});
			}
			else
			{
				// For example, if the pool has items for only two devices and a third one is
				// chosen, the user is told it is not available and the device box goes back to the
				// device held when it received focus.
				MessageBox.Show(this.languageDictionary.GetText(DICTIONARY_TAG.TEXT_NOT_AVAILABLE));
				deviceIdentifierBox.SelectedItem = this.prevConfigItem;
			}
		}
		/// <summary>
		/// Updates the control with the latest boiler data.
		/// </summary>
		public void Update() 
		{
			// The handlers are detached while the list is rebuilt, so clearing and refilling it
			// neither swaps pool items nor writes Visible; removing with a new delegate works
			// because delegates compare equal by target and method.
			comboBox.SelectedValueChanged -= new EventHandler(ComboBox_SelectedValueChanged);
			deviceIdentifierBox.SelectionChangeCommitted -= new EventHandler(deviceIdentifierBox_SelectionChangeCommitted);	
			checkBox.Click -= new EventHandler(CheckBox_Click);			SampleViewConfigurationItem selectedItem = comboBox.SelectedItem as SampleViewConfigurationItem;
			// The current selection is kept, the list is cleared, UpdateSelection puts the
			// selection back first, and matching pool items are appended after it; with no
			// selection the list holds pool items only.
			comboBox.Items.Clear();
			UpdateSelection(selectedItem);
			foreach (SampleViewConfigurationItem item in legendSettingsView.GetOptionalItems())
			{
				// With no device selected, nothing from the pool is added.
				if (deviceIdentifierBox.SelectedItem != null
					&& ((DeviceStateModel)deviceIdentifierBox.SelectedItem).DeviceIdentifier.ToString()
					.Equals(item.DeviceIdentifier.ToString()))
				{
					comboBox.Items.Add(item);
				}
			}
			checkBox.Click += new EventHandler(CheckBox_Click);
			comboBox.SelectedValueChanged += new EventHandler(ComboBox_SelectedValueChanged);
			deviceIdentifierBox.SelectionChangeCommitted +=new EventHandler(deviceIdentifierBox_SelectionChangeCommitted);		}
		/// <summary>
		/// The selected data item.
		/// </summary>
		public SampleViewConfigurationItem SelectedItem
		{
			get
			{
				// Null when nothing is selected in the item box.
				return comboBox.SelectedItem as SampleViewConfigurationItem;
			}
		}
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// LegendSettingsRowControl
			// 
			this.Name = "LegendSettingsRowControl";
			this.ResumeLayout(false);

		}
	}
}
