using System.Collections.Generic;

namespace ESPlus.Core
{
    /// <summary>
    /// A room of keyCount message types from StartKey on.
    /// </summary>
    public abstract class BaseMessageTypeRoom : IMessageTypeRoom
    {
        private int startKey;
        private int keyCount;
        private List<int> pushKeyList = new List<int>();

        protected BaseMessageTypeRoom(int _startKey, int _keyCount)
        {
            this.startKey = _startKey;
            this.keyCount = _keyCount;
        }

        /// <summary>
        /// The types that arrive at a client without its asking.
        /// </summary>
        protected abstract int[] GetPushKeys();

        /// <summary>
        /// Fills PushKeyList; call it again after StartKey changes.
        /// </summary>
        public void Initialize()
        {
            this.pushKeyList = new List<int>(this.GetPushKeys());
        }

        public int StartKey
        {
            get { return this.startKey; }
            set { this.startKey = value; }
        }

        public int MaxKeyValue
        {
            get { return this.startKey + this.keyCount - 1; }
        }

        public bool Contains(int messageType)
        {
            return messageType >= this.startKey && messageType <= this.MaxKeyValue;
        }

        public IList<int> PushKeyList
        {
            get { return this.pushKeyList; }
        }
    }
}
