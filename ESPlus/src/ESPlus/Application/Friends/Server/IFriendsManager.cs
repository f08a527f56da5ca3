/*
 * Server-side lookup of one owner's friend IDs, narrowed by a tag argument.
 */
using System.Collections.Generic;

namespace ESPlus.Application.Friends.Server
{
    public interface IFriendsManager
    {
        /// <summary>
        /// 获取好友列表。
        /// </summary>
        List<string> GetFriendsList(string ownerID, string tag);
    }
}
