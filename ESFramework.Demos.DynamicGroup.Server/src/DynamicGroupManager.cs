/*
 * Keeps every dynamic group in memory, keyed by group ID, and answers the engine's membership
 * queries from them. A group appears only through CreateGroup and is removed only through
 * DestroyGroup. Membership changes through JoinGroup and QuitGroup, and also on disconnect once
 * Initialize has subscribed to the user manager. Lookups that start from a user, such as
 * groupmates or a user's group, scan all groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ESPlus.Application.Group.Server;
using ESPlus.Rapid;
using ESFramework.Server;
using ESFramework.Server.UserManagement;
using ESBasic.Collections;
using ESBasic.ObjectManagement.Managers;

namespace ESFramework.Demos.DynamicGroup.Server
{
    public class DynamicGroupManager : IGroupManager
    {
        //Group id and Group
        private ObjectManager<string, Group> manager = new ObjectManager<string, Group>();  
       
        /// <summary>
        /// Without this call, users who disconnect stay listed in their groups.
        /// </summary>
        public void Initialize(IUserManager userManager)
        {
            userManager.SomeOneDisconnected += new ESBasic.CbGeneric<UserData, DisconnectedType>(UserManager_SomeOneDisconnected);
        }

        private void UserManager_SomeOneDisconnected(UserData user, DisconnectedType disconnectedType)
        {
            this.QuitGroup(user.UserID);
        }

        public void CreateGroup(string groupID, string userID)
        {
            // If the ID already exists, the existing group and its members are left as they are.
            Group group = manager.Get(groupID);
            if (group == null)
            { 
                group = new Group(groupID);
                manager.Add(groupID, group);
            }
        }

        public bool JoinGroup(string groupID, string userID)
        {
            Group group = manager.Get(groupID);
            if (group == null)
            {
                // Joining an unknown group fails instead of creating the group.
                return false;
            }
            group.Add(userID);
            return true;
        }

        public void DestroyGroup(string destroierID, string groupID)
        {
            Group group = manager.Get(groupID);
            // Only a current member may destroy the group. Any other call does nothing.
            if (group == null || !group.Contains(destroierID))
            {
                return;
            }
            manager.Remove(groupID);
        }

        public void QuitGroup(string groupID, string userID )
        {
            Group group = manager.Get(groupID);
            if (group == null)
            {
                return;
            }
            group.Remove(userID);
        }

        /// <summary>
        /// Removes the user from every group on disconnect. Groups left empty stay registered.
        /// </summary>
        public void QuitGroup(string userID)
        {  
            foreach (Group group in manager.GetAll())
            {
                group.Remove(userID);
            }
        }

        public List<string> GetGroupmates(string userID)
        {  
            // Gathers the members of each group that contains the user, including the user itself,
            // into one SortedArray.
            SortedArray<string> result = new SortedArray<string>();
            foreach (Group group in manager.GetAll())
            {
                if (group.Contains(userID))
                {
                    result.Add(group.GetMembers());
                }
            } 
            return result.GetAll();
        }

        public List<string> GetGroupMembers(string groupID)
        {
            Group group = manager.Get(groupID);
            if (group == null)
            {
                // Returns null rather than an empty list for an unknown group, so callers must
                // check.
                return null;
            }
            return group.GetMembers();
        }

        public string GetGroupID(string userID)
        {
            List<Group> groups = manager.GetAll();
            foreach (Group group in groups)
            {
                // Returns the first group found that contains the user, even though a user may
                // belong to several.
                if (group.GetMembers().Contains(userID))
                {
                    return group.GroupID;
                }
            }
            return null;
        }

      
    }
    
}
