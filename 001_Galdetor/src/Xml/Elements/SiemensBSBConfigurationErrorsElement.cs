/*
 * Wraps the repeated error elements; each becomes one SiemensBSBErrorElement in the Errors list,
 * with no list wrapper in the XML.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Galdetor.Xml.Elements
{
	[Serializable]
	public class SiemensBSBConfigurationErrorsElement
	{
		#region Fields
		private List<SiemensBSBErrorElement> errors;
		#endregion

		[XmlElement("error")]
		public List<SiemensBSBErrorElement> Errors
		{
			get
			{
				return errors;
			}
			set
			{
				errors = value;
			}
		}
	}
}
