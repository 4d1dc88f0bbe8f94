using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements.CANopenConfigurationElements
{
	/// <summary>
	/// The SDO objects of one model, one per sdo element, in the order their data is laid out.
	/// </summary>
	[Serializable]
	public class CANopenSDOListElement
	{
		#region Fields
		private List<CANopenSDOelement> listOfSDOelements = new List<CANopenSDOelement>();
		#endregion

		[XmlElement("sdo")]
		public List<CANopenSDOelement> ListOfSDOelements
		{
			get
			{
				return listOfSDOelements;
			}
			set
			{
				listOfSDOelements = value;
			}
		}
	}
}
