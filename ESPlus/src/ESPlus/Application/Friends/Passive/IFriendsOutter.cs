/*
 * Client-side view of friends: two events carry a friend's ID when that friend connects or goes
 * offline, plus queries for online friends and for friends by tag.
 */
using System.Collections.Generic;
using ESBasic;

namespace ESPlus.Application.Friends.Passive
{
    public interface IFriendsOutter
    {
        event CbGeneric<string> FriendConnected;
	    event CbGeneric<string> FriendOffline;
	    List<string> GetAllOnlineFriends();
        List<string> GetFriends(string tag);
    }
}
