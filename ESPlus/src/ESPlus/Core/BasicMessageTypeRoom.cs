/*
 * Message types 0 and 1 by default: Logon at StartKey and LogonResponse right after; no type is
 * pushed, so PushKeyList stays empty.
 */
namespace ESPlus.Core
{
    public class BasicMessageTypeRoom : BaseMessageTypeRoom
    {
        public BasicMessageTypeRoom() : base(0, 2)
        {
        }

        public int Logon
        {
            get { return this.StartKey; }
        }

        public int LogonResponse
        {
            get { return this.StartKey + 1; }
        }

        protected override int[] GetPushKeys()
        {
            return new int[0];
        }
    }
}
