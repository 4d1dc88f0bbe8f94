/*
 * Lets the user type a service code and send it to the boiler. The constructor adds a text box to
 * the base view's button panel. The overridden send handler first stores a typed code in the first
 * item of the SERVICE_CODE model, then lets the base handler send the model.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Galdetor.Configuration;
using Galdetor.Data;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Gui
{
    /// <summary>
    /// Shows the service code of the boiler and sends a new one: the code typed in is put in the
    /// service code model, which is then sent to the boiler.
    /// </summary>
    public class ServiceCodeView : RowControlsView
    {
        private IModelCache modelCache;
        private TextBox codeTextBox;

        public ServiceCodeView(GuiControl guiControl, LanguageDictionary languageDictionary, IModelCache modelCache)
            : base(guiControl, languageDictionary, ModelIdentifier.SERVICE_CODE,
                languageDictionary.GetText(DICTIONARY_TAG.TEXT_SERVICECODE_MENU), languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_SEND_TO_DEVICE))
        {
            this.modelCache = modelCache;
            this.Header = languageDictionary.GetText(DICTIONARY_TAG.TEXT_SERVICECODE_MENU);

            codeTextBox = new TextBox();
            codeTextBox.Width = 120;
            // buttonPanel belongs to RowControlsView, so the text box sits beside the base view's
            // send button.
            buttonPanel.Controls.Add(codeTextBox);
        }

        protected override void sendButton_Click(object sender, EventArgs e)
        {
            string code = codeTextBox.Text.Trim();
            // An empty or blank code skips the store and goes straight to the base send, which
            // sends the model as it stands.
            if (code.Length > 0)
            {
                IDataCollectionModel dataCollectionModel = modelCache.GetDataCollectionModel(ModelIdentifier.SERVICE_CODE, null);
                // Without a model or an item there is nothing to store the code in, so nothing is
                // sent either.
                if (dataCollectionModel == null || dataCollectionModel.ItemCount == 0)
                {
                    return;
                }
                DataCollectionItem item = dataCollectionModel.GetDataCollectionItem(0);
                // The code is checked before it is stored: its byte keeps only what fits (300 is 44).
                double number;
                // Only text that parses as a number in the current culture is checked against the
                // limits; any other text goes on to SetValueText, which may throw.
                if (double.TryParse(code, NumberStyles.Float, CultureInfo.CurrentCulture, out number) && !item.IsWithinLimits(number))
                {
                    DataLimits limits = item.ConfigurationItem.DataLimits;
                    // The warning shows the typed code and the allowed range, and the code is
                    // neither stored nor sent.
                    MessageBox.Show(this, code + "\n" + limits.Minimum + " .. " + limits.Maximum, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                try
                {
                    item.SetValueText(item.RowId, code);
                }
                catch (Exception exception)
                {
                    // A code the item rejects is reported here and is not sent.
                    MessageBox.Show(this, exception.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            base.sendButton_Click(sender, e);
        }
    }
}
