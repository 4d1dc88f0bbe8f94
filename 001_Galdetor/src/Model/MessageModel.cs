/*
 * Carries a single text message as a model with the MESSAGE identifier; the message can be set at
 * construction or later.
 */
using Galdetor.Data;

namespace Galdetor.Model
{
	public class MessageModel : Model
	{
		private string message;
		public string Message
		{
			get { return message; }
			set { message = value; }
		}
		
		public MessageModel() : base(ModelIdentifier.MESSAGE)
		{
		}
		
		public MessageModel(string message) : base(ModelIdentifier.MESSAGE)
		{
			this.message = message;
		}
	}
}
