namespace ESPlus.Core.Server
{
    /// <summary>
    /// Relays a message of its room to the user the message is addressed to.
    /// </summary>
    public class P2PMessageProcesser : BaseP2PMessageProcesser
    {
        private IMessageTypeRoom messageTypeRoom;
        public IMessageTypeRoom MessageTypeRoom
        {
            get { return messageTypeRoom; }
            set { messageTypeRoom = value; }
        }

        public override bool CanProcess(int messageType)
        {
            return this.messageTypeRoom.Contains(messageType);
        }
    }
}
