// Stand-in for the ESFramework library: a small working replacement written from its callers.
namespace ESFramework.Core
{
    public class Message : IMessage
    {
        private IMessageHeader header;
        private byte[] body;

        public Message(IMessageHeader _header, byte[] _body)
        {
            this.header = _header;
            this.body = _body;
        }

        public IMessageHeader Header
        {
            get { return this.header; }
        }

        public byte[] Body
        {
            get { return this.body; }
        }
    }
}
