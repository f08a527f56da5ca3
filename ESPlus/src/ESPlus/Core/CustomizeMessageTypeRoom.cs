/*
 * Six custom message types, 100 to 105 by default, each an offset from StartKey, so moving
 * StartKey moves them all. Information, InformationNeedAck, Broadcast and Request go into
 * PushKeyList; Ack and Response are left out of it.
 */
namespace ESPlus.Core
{
    public class CustomizeMessageTypeRoom : BaseMessageTypeRoom
    {
        public CustomizeMessageTypeRoom() : base(100, 6)
        {
        }

        public int Information
        {
            get { return this.StartKey; }
        }

        public int InformationNeedAck
        {
            get { return this.StartKey + 1; }
        }

        public int Ack
        {
            get { return this.StartKey + 2; }
        }

        public int Broadcast
        {
            get { return this.StartKey + 3; }
        }

        public int Request
        {
            get { return this.StartKey + 4; }
        }

        public int Response
        {
            get { return this.StartKey + 5; }
        }

        protected override int[] GetPushKeys()
        {
            return new int[] { this.Information, this.InformationNeedAck, this.Broadcast, this.Request };
        }
    }
}
