/*
 * Wraps the repeated errorCode elements of the configuration; each one becomes a
 * SiemensBSBErrorCodeElement in the ErrorCodes list.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Galdetor.Xml.Elements
{
	[Serializable]
	public class SiemensBSBConfigurationErrorCodesElement
	{
		#region Fields
		private List<SiemensBSBErrorCodeElement> errorCodes;
		#endregion

		[XmlElement("errorCode")]
		public List<SiemensBSBErrorCodeElement> ErrorCodes
		{
			get
			{
				return errorCodes;
			}
			set
			{
				errorCodes = value;
			}
		}
	}
}
