using System.Xml.Serialization;

using Galdetor.Model;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// The message stored with a data file, as the element's text.
	/// </summary>
	public class MessageModelElement
	{
		#region Fields
		private string message;
		#endregion

		#region Constructors
		/// <summary>
		/// A parameterless constructor is required by XmlSerializer.
		/// </summary>
		public MessageModelElement()
		{
		}

		public MessageModelElement(MessageModel messageModel)
		{
			this.message = messageModel.Message;
		}
		#endregion

		#region Public properties
		[XmlText()]
		public string Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}
		#endregion

		public MessageModel ToMessageModel()
		{
			return new MessageModel(message);
		}
	}
}
