/*
 * Shows a chosen range of EEPROM bytes as a hex dump. The range is not kept in the view but on the
 * shared ModelIdentifier.EPROM object: PrepareRange fills it when it is empty, readButton_Click
 * writes the up-down values into it before asking GuiControl for the EEPROM view, and
 * SetEepromData renders the rows it is given and then copies the model's range back into the
 * up-downs through ShowRange. The title names the file from FILE_INFO property events, which the
 * view listens to from construction until Dispose, and a read from the boiler clears that name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Language;
using Galdetor.Model;
using Galdetor.Service;

namespace Galdetor.Gui
{
    /// <summary>
    /// Shows a part of the EEPROM of the boiler as a hex dump (address, 16 bytes, the bytes as
    /// text). The start address and the length of the part read are chosen in the view; the dump
    /// can be saved to a file and opened again.
    /// </summary>
    public class EepromView : DataView, IPropertyListener
    {
        /// <summary>
        /// Length read when the configuration of the boiler gives no EEPROM size.
        /// </summary>
        private const int DefaultLength = 256;

        private GuiControl guiControl;
        private LanguageDictionary languageDictionary;
        private PropertyService propertyService;
        private IBoilerIdentifier boilerIdentifier;
        private string viewName;
        private string fileName;

        private MenuStrip menuStrip;
        private ToolStripMenuItem eepromMenu;
        private ToolStripMenuItem readMenuItem;
        private ToolStripMenuItem openMenuItem;
        private ToolStripMenuItem saveMenuItem;
        private Panel rangePanel;
        private NumericUpDown startUpDown;
        private NumericUpDown lengthUpDown;
        private Button readButton;
        private Label headerLabel;
        private TextBox dumpTextBox;

        public EepromView(GuiControl guiControl, LanguageDictionary languageDictionary, PropertyService propertyService, IBoilerIdentifier boilerIdentifier)
        {
            this.guiControl = guiControl;
            this.languageDictionary = languageDictionary;
            this.propertyService = propertyService;
            this.boilerIdentifier = boilerIdentifier;
            this.viewName = "EEPROM";

            InitializeComponent();
            // Must follow InitializeComponent, because ShowRange writes into the up-downs; through
            // PrepareRange it also gives the model a range before the first read.
            ShowRange();

            propertyService.RegisterPropertyListener(this, Property.FILE_INFO);
            guiControl.DisableLoadingIcon();
        }

        /// <summary>
        /// Gives the EEPROM model a range to read when it has none yet: from address 0, the
        /// EEPROM size of the boiler's configuration, of its default device.
        /// </summary>
        public static void PrepareRange(IBoilerIdentifier boilerIdentifier)
        {
            // The range lives on this shared static object, so values set here stay in place for
            // later views and reads.
            EepromModelIdentifier eeprom = (EepromModelIdentifier)ModelIdentifier.EPROM;
            // Only a length of zero or less counts as no range yet; a range chosen earlier is kept
            // together with its start.
            if (eeprom.Length <= 0)
            {
                eeprom.StartIndex = 0;
                // Example: an EepromSize of 512 gives a length of 512; a null identifier or a size
                // of 0 gives DefaultLength, 256.
                eeprom.Length = boilerIdentifier != null && boilerIdentifier.EepromSize > 0 ? boilerIdentifier.EepromSize : DefaultLength;
            }
            // Checked apart from the length, so a range that already exists still gets a device
            // when it has none.
            if (eeprom.Device == null && boilerIdentifier != null)
            {
                eeprom.Device = boilerIdentifier.GetDefaultDevice(ModelIdentifier.EPROM);
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            readMenuItem = new ToolStripMenuItem("Read from boiler", null, new EventHandler(readButton_Click));
            readMenuItem.ShortcutKeys = Keys.F5;
            openMenuItem = new ToolStripMenuItem("Open...", null, new EventHandler(openMenuItem_Click));
            saveMenuItem = new ToolStripMenuItem("Save...", null, new EventHandler(saveMenuItem_Click));
            eepromMenu = new ToolStripMenuItem(viewName);
            eepromMenu.DropDownItems.AddRange(new ToolStripItem[] { readMenuItem,
                                                                    new ToolStripSeparator(),
                                                                    openMenuItem,
                                                                    saveMenuItem });
            menuStrip = new MenuStrip();
            menuStrip.Items.Add(eepromMenu);

            Label startLabel = new Label();
            startLabel.Text = "Start (hex)";
            startLabel.AutoSize = true;
            startLabel.Location = new Point(6, 9);
            startUpDown = new NumericUpDown();
            startUpDown.Hexadecimal = true;
            startUpDown.Maximum = 0xFFFFFF;
            startUpDown.Location = new Point(80, 6);
            startUpDown.Width = 80;
            Label lengthLabel = new Label();
            lengthLabel.Text = "Length";
            lengthLabel.AutoSize = true;
            lengthLabel.Location = new Point(172, 9);
            lengthUpDown = new NumericUpDown();
            lengthUpDown.Minimum = 1;
            lengthUpDown.Maximum = 0x10000;
            lengthUpDown.Location = new Point(226, 6);
            lengthUpDown.Width = 80;
            readButton = new Button();
            readButton.Text = "Read";
            readButton.Location = new Point(318, 4);
            readButton.Click += new EventHandler(readButton_Click);
            rangePanel = new Panel();
            rangePanel.Dock = DockStyle.Top;
            rangePanel.Height = 32;
            rangePanel.Controls.AddRange(new Control[] { startLabel, startUpDown, lengthLabel, lengthUpDown, readButton });

            headerLabel = new Label();
            headerLabel.Dock = DockStyle.Top;
            headerLabel.Height = 22;
            headerLabel.Padding = new Padding(4, 0, 4, 0);
            headerLabel.TextAlign = ContentAlignment.MiddleLeft;
            headerLabel.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_NOT_AVAILABLE);

            dumpTextBox = new TextBox();
            dumpTextBox.Multiline = true;
            dumpTextBox.ReadOnly = true;
            dumpTextBox.WordWrap = false;
            dumpTextBox.ScrollBars = ScrollBars.Both;
            dumpTextBox.Dock = DockStyle.Fill;
            dumpTextBox.Font = new Font(FontFamily.GenericMonospace, 9.0f);
            dumpTextBox.BackColor = SystemColors.Window;

            this.Controls.Add(dumpTextBox);
            this.Controls.Add(headerLabel);
            this.Controls.Add(rangePanel);
            this.Controls.Add(menuStrip);
            this.MainMenuStrip = menuStrip;
            this.ClientSize = new Size(640, 480);
            this.MinimumSize = new Size(420, 240);
            this.Text = viewName;

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void ShowRange()
        {
            PrepareRange(boilerIdentifier);
            EepromModelIdentifier eeprom = (EepromModelIdentifier)ModelIdentifier.EPROM;
            // Setting Value outside Minimum..Maximum throws ArgumentOutOfRangeException, so the
            // model's numbers are clamped first: a length of 0x20000 shows as 0x10000, and a
            // negative start shows as 0.
            startUpDown.Value = Math.Max(startUpDown.Minimum, Math.Min(startUpDown.Maximum, eeprom.StartIndex));
            lengthUpDown.Value = Math.Max(lengthUpDown.Minimum, Math.Min(lengthUpDown.Maximum, eeprom.Length));
        }

        /// <summary>
        /// Shows the EEPROM data: each row of the model holds the bytes from its start address.
        /// </summary>
        public void SetEepromData(IBoilerIdentifier boilerIdentifier, DataModel dataModel)
        {
            // A null argument keeps the identifier already held.
            if (boilerIdentifier != null)
            {
                this.boilerIdentifier = boilerIdentifier;
            }
            StringBuilder dump = new StringBuilder();
            int byteCount = 0;
            if (dataModel != null)
            {
                // Each row's key is the address of its first byte; its bytes are split into lines
                // of 16.
                foreach (KeyValuePair<long, byte[]> row in dataModel.TableRows)
                {
                    // A null row is treated as empty: it gives no lines and adds 0 to the count.
                    byte[] data = row.Value ?? new byte[0];
                    for (int offset = 0; offset < data.Length; offset += 16)
                    {
                        // Address of the line, as four hex digits or more: a key of 0x100 at
                        // offset 32 gives "0120".
                        dump.Append((row.Key + offset).ToString("X4")).Append("  ");
                        StringBuilder text = new StringBuilder();
                        for (int i = 0; i < 16; i++)
                        {
                            // A short last line is padded with three spaces for each missing byte
                            // so the text column stays aligned; 20 bytes give a second line of 4
                            // bytes followed by 36 spaces.
                            if (offset + i < data.Length)
                            {
                                byte value = data[offset + i];
                                dump.Append(value.ToString("X2")).Append(' ');
                                // Only printable ASCII, 0x20 to 0x7E, is shown as itself; every
                                // other byte is shown as '.'.
                                text.Append(value >= 0x20 && value < 0x7F ? (char)value : '.');
                            }
                            else
                            {
                                dump.Append("   ");
                            }
                        }
                        dump.Append(' ').Append(text).Append("\r\n");
                    }
                    byteCount += data.Length;
                }
            }
            dumpTextBox.Text = dump.ToString();
            dumpTextBox.Select(0, 0);
            // The count covers the bytes of all rows together; with none, the dictionary's
            // not-available text is shown.
            headerLabel.Text = byteCount > 0 ? string.Format("{0} bytes", byteCount) : languageDictionary.GetText(DICTIONARY_TAG.TEXT_NOT_AVAILABLE);
            ShowRange();
            UpdateViewTitle();
        }

        public override void SetControls(IModelCache modelCache, DeviceIdentifier currentDevice)
        {
            UpdateViewTitle();
        }

        private void UpdateViewTitle()
        {
            // Only the file part of the path is shown, for example "EEPROM - dump.bin".
            this.Text = fileName != null ? viewName + " - " + System.IO.Path.GetFileName(fileName) : viewName;
        }

        public void OnPropertyEvent(Property property, object propertyArguments)
        {
            if (property == Property.FILE_INFO)
            {
                FileInfo fileInfo = propertyArguments as FileInfo;
                // FILE_INFO for other models, such as samples, is ignored.
                if (fileInfo != null && fileInfo.FileType != null && ModelIdentifier.EPROM.Equals(fileInfo.FileType.ModelIdentifier))
                {
                    fileName = fileInfo.FileName;
                    UpdateViewTitle();
                }
            }
        }

        /// <summary>
        /// Reads the chosen part of the EEPROM from the boiler.
        /// </summary>
        private void readButton_Click(object sender, EventArgs e)
        {
            EepromModelIdentifier eeprom = (EepromModelIdentifier)ModelIdentifier.EPROM;
            // The up-down bounds keep both values whole and well inside the int range.
            eeprom.StartIndex = (int)startUpDown.Value;
            eeprom.Length = (int)lengthUpDown.Value;
            if (boilerIdentifier != null)
            {
                eeprom.Device = boilerIdentifier.GetDefaultDevice(ModelIdentifier.EPROM);
            }
            // The data will come from the boiler, so the title stops naming a file the next time
            // it is updated.
            fileName = null;
            // The range and device are not passed as arguments; they travel on the shared EPROM
            // model set above.
            guiControl.ShowView(ViewIdentifier.GetViewIdentifier(DataType.EEPROM));
        }

        private void openMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.ShowFileData(ModelIdentifier.EPROM, null);
        }

        private void saveMenuItem_Click(object sender, EventArgs e)
        {
            guiControl.SendBoilerData(ModelIdentifier.EPROM, DataSource.FILE);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unregistering keeps the property service from calling into a disposed view.
                propertyService.UnregisterPropertyListener(this, Property.FILE_INFO);
            }
            base.Dispose(disposing);
        }
    }
}
