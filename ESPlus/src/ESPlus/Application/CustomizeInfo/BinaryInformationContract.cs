/*
 * Body of a custom message: an integer information type chosen by the caller and the raw content
 * bytes, both read-write properties so the property serializer can write and read them.
 */
namespace ESPlus.Application.CustomizeInfo
{
    public class BinaryInformationContract
    {
        private int informationType = 0;
        private byte[] content = null;

        public BinaryInformationContract()
        {
        }

        /// <summary>
        /// InformationType stays 0, as in the server's query Response.
        /// </summary>
        public BinaryInformationContract(byte[] _content)
        {
            this.content = _content;
        }

        public BinaryInformationContract(int _informationType, byte[] _content)
        {
            this.informationType = _informationType;
            this.content = _content;
        }

        public int InformationType
        {
            get { return informationType; }
            set { informationType = value; }
        }

        public byte[] Content
        {
            get { return content; }
            set { content = value; }
        }
    }
}
