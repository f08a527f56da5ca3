/*
 * Lazily caches each owner's friend list in front of an inner IFriendManager. A miss queries the
 * inner manager and stores the result, and the inner manager's FriendChanged event evicts that
 * owner's entry before the event is forwarded to this object's subscribers. Initialize must run
 * after the inner manager is set, or cached lists are never evicted.
 */
using System;
using System.Collections.Generic;
using ESBasic.ObjectManagement.Managers;
using ESBasic;

namespace ESPlus.Core.Server
{
    /// <summary>
    /// <see cref="IFriendManager"/>的缓存实现。因为好友变化是一个低频事件，因此缓存是很好的解决方案。
    /// </summary>
    public class CachedFriendManager : MarshalByRefObject, IFriendManager, IDisposable
    {
        public override object InitializeLifetimeService()
        {
            // A null lease keeps this remoting object alive for as long as its host runs.
            return null;
        }

        #region IFriendManager 成员
        ObjectManager<string, List<string>> cachedFriendManager = new ObjectManager<string, List<string>>();

        /// <summary>
        /// 用户的好友，好友量在变化时会触发该事件。
        /// </summary>
        public event CbGeneric<string> FriendChanged;

        #endregion

        public CachedFriendManager()
        {            
        }


        public CachedFriendManager(IFriendManager manager)            
        {
            this.innerFriendManager = manager;            
        }
     
        /// <summary>
        /// 设置好友管理器。必须在Initialize方法之前赋值。
        /// </summary>
        public IFriendManager FriendManager
        {
            set { innerFriendManager = value; }
        }
        IFriendManager innerFriendManager;       

        /// <summary>
        /// 初始化。
        /// </summary>
        public void Initialize()
        {
           innerFriendManager.FriendChanged += new CbGeneric<string>(innerFriendManager_FriendChanged); 
        }

        void innerFriendManager_FriendChanged(string obj)
        {
            // Evicting the entry, instead of reloading it, means the next GetFriendList fetches
            // fresh data. The eviction happens before subscribers are notified, so they already
            // see the new list when they react.
            cachedFriendManager.Remove(obj);
            if (this.FriendChanged != null)
            {
                this.FriendChanged(obj);
            }
        }

        #region IFriendManager 成员

        /// <summary>
        /// 获取用户的好友列表。
        /// </summary>
        /// <param name="ownerID"></param>
        /// <returns></returns>
        public List<string> GetFriendList(string ownerID)
        {
            List<string> list = cachedFriendManager.Get(ownerID);
            // A null entry is treated as a miss, so a null result is never served from the cache
            // and the inner manager is asked again.
            if (list != null)
            {
                return list;
            }

            list = innerFriendManager.GetFriendList(ownerID);

            this.cachedFriendManager.Add(ownerID, list);

            return list;
        }

        #endregion

        #region IDisposable 成员

        public void Dispose()
        {
            // Removal works with a new delegate because delegates compare equal by target and
            // method.
            innerFriendManager.FriendChanged -= new CbGeneric<string>(innerFriendManager_FriendChanged);
        }

        #endregion
    }
}
