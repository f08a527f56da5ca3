/*
 * Lazily caches group member lists in front of an inner IGroupManager. GetMemberList fills the
 * cache on a miss, and the inner GroupMembersChanged event evicts that group's entry before the
 * event is forwarded. GetGroupmateList and GetOwnerGroupIDList are not cached and always go to the
 * inner manager. Initialize must run after the inner manager is set for eviction to work.
 */
using System;
using System.Collections.Generic;
using ESBasic.ObjectManagement.Managers;
using ESBasic;

namespace ESPlus.Core.Server
{
    /// <summary>
    /// <see cref="IGroupManager"/>的缓存实现。因为组的变化是一个低频事件，因此缓存是很好的解决方案。
    /// </summary>
    public class CachedGroupManager : MarshalByRefObject, IGroupManager, IDisposable
    {
        public override object InitializeLifetimeService()
        {
            // A null lease keeps this remoting object alive for as long as its host runs.
            return null;
        }

        #region IGroupManager 成员
        ObjectManager<string, List<string>> cachedGroupManager = new ObjectManager<string, List<string>>();
        
        /// <summary>
        /// 群成员列表改变后会触发该事件。
        /// </summary>
        public event CbGeneric<string> GroupMembersChanged;

        #endregion

        public CachedGroupManager()
        {            
        }


        public CachedGroupManager(IGroupManager manager)            
        {
            this.innerGroupManager = manager;            
        }
     
        /// <summary>
        /// 设置组管理器。必须在Initialize方法之前赋值。
        /// </summary>
        public IGroupManager GroupManager
        {
            set { innerGroupManager = value; }
        }
        IGroupManager innerGroupManager;       

        /// <summary>
        /// 初始化。
        /// </summary>
        public void Initialize()
        {
           innerGroupManager.GroupMembersChanged += new CbGeneric<string>(innerGroupManager_GroupMembersChanged); 
        }

        void innerGroupManager_GroupMembersChanged(string obj)
        {
            // The group's entry is removed first, so subscribers calling GetMemberList from the
            // event get fresh data.
            cachedGroupManager.Remove(obj);
            if (this.GroupMembersChanged != null)
            {
                this.GroupMembersChanged(obj);
            }
        }

        #region ICachedGroupManager 成员

        /// <summary>
        /// 获取组的成员。
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public List<string> GetMemberList(string groupID)
        {
            List<string> list = cachedGroupManager.Get(groupID);
            // Only a non-null cached list counts as a hit. Otherwise the inner manager is queried
            // and its result is stored under the group ID.
            if (list != null)
            {
                return list;
            }

            list = innerGroupManager.GetMemberList(groupID);

            this.cachedGroupManager.Add(groupID, list);

            return list;
        }

        #endregion

        #region IGroupManager 成员
        public List<string> GetGroupmateList(string userID)
        {
            // Passes straight through with no caching, so member-change events do not affect this
            // result.
            return this.innerGroupManager.GetGroupmateList(userID);
        }

        public List<string> GetOwnerGroupIDList(string userID)
        {
            return this.innerGroupManager.GetOwnerGroupIDList(userID);
        }

        #endregion

        #region IDisposable 成员

        public void Dispose()
        {
            try
            {
                // The unsubscribe uses a new delegate, which matches the one added in Initialize.
                // Any exception is swallowed, so Dispose never throws.
                innerGroupManager.GroupMembersChanged -= new CbGeneric<string>(innerGroupManager_GroupMembersChanged);
            }
            catch
            {
            }
        }

        #endregion
    }
}
