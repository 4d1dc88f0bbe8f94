/*
 * Pairs a message with the 64-bit key written before it in binary data files; both values are set
 * once in the constructor.
 */
using Galdetor.Communication;

namespace Galdetor.IO
{
    public class KeyMessagePair
    {
        private long key;
        private Message message;

        public long Key
        {
            get { return key; }
        }

        public Message Message
        {
            get { return message; }
        }

        public KeyMessagePair(long key, Message message)
        {
            this.key = key;
            this.message = message;
        }
    }
}
