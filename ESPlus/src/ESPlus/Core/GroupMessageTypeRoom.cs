namespace ESPlus.Core
{
    /// <summary>
    /// A groupmate's going online or offline; the header's UserID names the groupmate.
    /// </summary>
    public class GroupMessageTypeRoom : BaseMessageTypeRoom
    {
        public GroupMessageTypeRoom() : base(200, 2)
        {
        }

        public int GroupmateOnline
        {
            get { return this.StartKey; }
        }

        public int GroupmateOffline
        {
            get { return this.StartKey + 1; }
        }

        protected override int[] GetPushKeys()
        {
            return new int[] { this.GroupmateOnline, this.GroupmateOffline };
        }
    }
}
