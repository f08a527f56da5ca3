/*
 * Supplies a friend manager under which no user has friends: each call returns a new empty list,
 * so a caller adding to one result does not affect later results.
 */
using System.Collections.Generic;
using ESFramework.Server.UserManagement;
using ESBasic;

namespace ESPlus.Core.Server
{   
    /// <summary>
    /// 空好友管理器，总是返回一个空的好友列表。
    /// </summary>
    public class EmptyFriendManager:IFriendManager
    { 
        /// <summary>
        /// 空事件
        /// </summary>
        public event CbGeneric<string> FriendChanged;       
     
        /// <summary>
        /// 返回某用户的好友列表。
        /// 如果返回null或者List的Count属性值是0，说明该用户没有好友。
        /// </summary>
        public List<string> GetFriendList(string userID)
        {
            return new List<string>();
        }
    }
}
