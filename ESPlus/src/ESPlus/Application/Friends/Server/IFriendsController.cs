/*
 * Two read-write switches: one enables friend notification, the other chooses whether a notify
 * thread is used.
 */
namespace ESPlus.Application.Friends.Server
{
    public interface IFriendsController
    {
        bool FriendNotifyEnabled { get; set; }

        bool UseFriendNotifyThread { get; set; }
    }
}
