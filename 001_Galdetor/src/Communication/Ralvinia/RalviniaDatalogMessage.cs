using System;

using Galdetor.Framework;

namespace Galdetor.Communication.Ralvinia
{
	/// <summary>
	/// Data message that conforms to the RALVINIA DATASHEET V.1.xx protocol. Used for retrieving data from the installation.
	/// </summary>
	public class RalviniaDatalogMessage : Message
	{
		public RalviniaDatalogMessage(byte[] message) : base(message)
		{
		}

        public override bool IsAcknowledged()
        {
            return true;
        }


		public override byte[] GetData()
		{
            // Drops 2 leading and 2 trailing framing bytes, so a 10-byte frame gives 6 data bytes
            // starting at index 2. Frames of 4 bytes or fewer return null.
            int length = content.Length - 4;
            if (length > 0)
            {
                byte[] data = new byte[length];
                Array.Copy(content, 2, data, 0, length);
                return data;
            }
            return null;
		}


		private void InitializeMessage(byte[] data)
		{
			content = data;
		}


        public override int  MessageLength
{
            get { return content.Length - 4; }
}
    }
}
