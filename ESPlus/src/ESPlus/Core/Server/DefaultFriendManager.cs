/*
 * Treats every user the user manager reports as online as a friend of the requester, so a friend
 * list is the online list minus the requester.
 */
using System.Collections.Generic;
using ESFramework.Server.UserManagement;
using ESBasic;

namespace ESPlus.Core.Server
{   
    /// <summary>
    /// 默认好友关系管理模块。
    /// </summary>
    public class DefaultFriendManager:IFriendManager
    {
        /// <summary>
        /// Source of the online list; it must be set through the constructor or the UserManager
        /// setter before GetFriendList is called.
        /// </summary>
        IUserManager um;      

        /// <summary>
        /// 实例化
        /// </summary>
        public DefaultFriendManager()
        {           
        }

        /// <summary>
        /// 实例化
        /// </summary>
        /// <param name="mgr">用户管理器</param>
        public DefaultFriendManager(IUserManager mgr)
        {
            this.um = mgr;
        }

        /// <summary>
        /// 发生在好友可能发生变化的时候。这个值会传递到各个客户端，客户端会主动的重新获取好友列表(即调用方法TryGetFriendList)。
        /// </summary>
        public event CbGeneric<string> FriendChanged;

        /// <summary>
        /// 设置用户管理器。
        /// </summary>
        public IUserManager UserManager
        {
            set 
            {
                this.um = value;
            }
        }
      


        /// <summary>
        /// 返回某用户的好友列表。
        /// 如果返回null或者List的Count属性值是0，说明该用户没有好友。
        /// </summary>
        public List<string> GetFriendList(string userID)
        {
            List<string> list= this.um.GetOnlineUserList();
            // Removes the requester, e.g. online A, B, C asked by B gives A, C; a requester not in
            // the list leaves it unchanged.
            list.Remove(userID);            

            return list;
        }
    }
}
