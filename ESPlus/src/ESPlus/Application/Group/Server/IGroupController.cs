namespace ESPlus.Application.Group.Server
{
    public interface IGroupController
    {
        /// <summary>
        /// Whether a user's online groupmates are told when it connects or disconnects.
        /// </summary>
        bool GroupNotifyEnabled { get; set; }
    }
}
