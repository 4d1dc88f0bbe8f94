using Galdetor.Data;
using Galdetor.Language;

namespace Galdetor.Gui
{
    /// <summary>
    /// Sets the boiler configuration number: the value is edited in its row and sent to the
    /// boiler.
    /// </summary>
    public class BoilerConfigNrView : RowControlsView
    {
        public BoilerConfigNrView(GuiControl guiControl, LanguageDictionary languageDictionary)
            : base(guiControl, languageDictionary, ModelIdentifier.BOILER_CONFIG_NR,
                languageDictionary.GetText(DICTIONARY_TAG.TEXT_SET_BOILER_CONFIG_NR), languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_SEND_TO_DEVICE))
        {
        }
    }
}
