/*
 * Abstract base that holds a raw byte array; subclasses supply the message length, the
 * acknowledgement check and the data extraction, while the base only exposes the bytes.
 */
namespace Galdetor.Communication
{
    public abstract class Message
    {
        protected byte[] content;

        public Message()
        { }

        public Message( byte[] content )
        {
            this.content = content;
        }

        public byte[] Content { get { return content; } }
        /// <summary>
        /// Throws NullReferenceException if the parameterless constructor was used and no subclass
        /// assigned content.
        /// </summary>
        public int Length { get { return content.Length; } }
        public abstract int MessageLength { get; }
        public abstract bool IsAcknowledged();
        public abstract byte[] GetData();
    }
}
