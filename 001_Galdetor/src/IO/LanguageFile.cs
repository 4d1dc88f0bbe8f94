/*
 * Wraps a language dictionary given at construction and returns it unchanged from
 * GetLanguageDictionary; nothing is loaded here.
 */
using Galdetor.Language;
using Galdetor.Framework;

namespace Galdetor.IO
{
	public class LanguageFile
	{
		private LanguageDictionary languageDictionary;
		
		public LanguageFile(LanguageDictionary languageDictionary)
		{
			this.languageDictionary = languageDictionary;
		}
		
		public LanguageDictionary GetLanguageDictionary()
		{
			return languageDictionary;
		}
	}
}
