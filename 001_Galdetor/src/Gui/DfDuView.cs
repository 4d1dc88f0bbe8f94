using Galdetor.Data;
using Galdetor.Language;

namespace Galdetor.Gui
{
    /// <summary>
    /// Sets the DF and DU codes of the boiler: the values are edited in their rows and sent to the
    /// boiler.
    /// </summary>
    public class DfDuView : RowControlsView
    {
        public DfDuView(GuiControl guiControl, LanguageDictionary languageDictionary)
            : base(guiControl, languageDictionary, ModelIdentifier.DF_DU,
                languageDictionary.GetText(DICTIONARY_TAG.TEXT_SET_DFDU), languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_SEND_TO_DEVICE))
        {
        }
    }
}
