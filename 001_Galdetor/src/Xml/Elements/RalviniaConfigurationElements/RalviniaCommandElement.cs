using System;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements.RalviniaConfigurationElements
{
	/// <summary>
	/// One Ralvinia command: its number, its two parameter bytes, the kind of message it is sent
	/// as and the byte in the model where its answer goes.
	/// </summary>
	[Serializable]
	public class RalviniaCommandElement
	{
		#region Fields
		private byte commandNr;
		private int byteIndex;
		private string messageType;
		private byte parameter0;
		private byte parameter1;
		#endregion

		#region Public properties
		[XmlAttribute("commandnr")]
		public byte CommandNr
		{
			get
			{
				return commandNr;
			}
			set
			{
				commandNr = value;
			}
		}

		[XmlAttribute("byte")]
		public int ByteIndex
		{
			get
			{
				return byteIndex;
			}
			set
			{
				byteIndex = value;
			}
		}

		/// <summary>
		/// OT, OTLIKE or DATALOG (any case).
		/// </summary>
		[XmlAttribute("messagetype")]
		public string MessageType
		{
			get
			{
				return messageType;
			}
			set
			{
				messageType = value;
			}
		}

		[XmlAttribute("parameter0")]
		public byte Parameter0
		{
			get
			{
				return parameter0;
			}
			set
			{
				parameter0 = value;
			}
		}

		[XmlAttribute("parameter1")]
		public byte Parameter1
		{
			get
			{
				return parameter1;
			}
			set
			{
				parameter1 = value;
			}
		}
		#endregion
	}
}
