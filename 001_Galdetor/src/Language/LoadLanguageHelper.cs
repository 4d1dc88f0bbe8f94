/*
 * Decides which language dictionary the program starts with. On the first run it asks the user
 * through a language selector, saves the choice to the application settings file and loads it. A
 * cancelled dialog returns null, which callers must handle. On later runs the stored language is
 * loaded directly.
 */
using System.Windows.Forms;

using Galdetor.Data;
using Galdetor.IO;
using Galdetor.Framework;
using Galdetor.Model;

namespace Galdetor.Language
{
	public class LoadLanguageHelper
	{
		ApplicationModel applicationModel;
		FileManager fileManager;
		
		public LoadLanguageHelper(ApplicationModel applicationModel, FileManager fileManager) 
		{
			this.applicationModel = applicationModel;
			this.fileManager = fileManager;
		}
		
		public LanguageDictionary LoadLanguageDictionary()
		{	
			if(applicationModel.FirstTime)
			{
				var languageSelector = new Gui.LanguageSelector(fileManager, applicationModel.LanguageName);
				
				if(languageSelector.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					applicationModel.LanguageName = languageSelector.SelectedLanguageName.Value;
					ApplicationExpert.Instance.SaveApplicationSettings(DataType.ApplicationFile);
				}
				else
				{
					return null;
				}
			}
			
			return fileManager.LoadLanguageDictionary(applicationModel.LanguageName);
		}
	}
}
