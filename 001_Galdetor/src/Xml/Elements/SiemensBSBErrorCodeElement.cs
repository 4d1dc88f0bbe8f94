using System;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// An error code of a Siemens BSB boiler and whether it is "blocking" or "locking".
	/// </summary>
	[Serializable]
	public class SiemensBSBErrorCodeElement
	{
		#region Fields
		private long number;
		private string type;
		#endregion

		#region Public properties
		[XmlAttribute("number")]
		public long Number
		{
			get
			{
				return number;
			}
			set
			{
				number = value;
			}
		}

		/// <summary>
		/// "blocking" or "locking", compared exactly.
		/// </summary>
		[XmlAttribute("type")]
		public string Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}
		#endregion
	}
}
