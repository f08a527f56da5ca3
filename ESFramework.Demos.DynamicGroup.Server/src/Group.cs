/*
 * Holds one group's ID and its members' user IDs in a SortedArray, which DynamicGroupManager uses
 * for joins, quits and membership checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESBasic.Collections;

namespace ESFramework.Demos.DynamicGroup.Server
{
    public class Group
    {
        #region Constructor
        public Group(string id)
        {
            this.groupID = id;
        }
        #endregion Constructor

        #region Property
        /// <summary>
        /// Set only by the constructor, so a group's ID never changes.
        /// </summary>
        private string groupID;
        public string GroupID
        {
            get { return groupID; }
        } 
        /// <summary>
        /// Members are stored by user ID alone, with no other user data.
        /// </summary>
        private SortedArray<string> members = new SortedArray<string>(); 
        #endregion Property

        #region Methods
        public void Add(string userID)
        {
            this.members.Add(userID);
        }

        public void Remove(string userID)
        {
            this.members.Remove(userID);
        }

        public bool Contains(string userID)
        {
            return this.members.Contains(userID);
        }

        public List<string> GetMembers()
        {
            // Callers receive the list from SortedArray.GetAll rather than the field itself.
            return this.members.GetAll();
        }
        #endregion Methods

    }
}
