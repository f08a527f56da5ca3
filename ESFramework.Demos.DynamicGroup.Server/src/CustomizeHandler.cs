/*
 * Turns custom client messages into group operations on the shared DynamicGroupManager and sends
 * membership notices to other clients. Initialize must be called with the manager and the engine's
 * customize controller before any message arrives, because both handlers use those fields. One-way
 * messages reach HandleInformation, which dispatches on the information type to create, destroy or
 * quit a group. Joining arrives as a query through HandleQuery, so the sender gets a success flag
 * back. Every payload is a GroupContract read with CompactPropertySerializer from offset 0, and
 * notices carry the acting user ID as UTF-8 bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using ESFramework.Demos.DynamicGroup.Core;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Application.CustomizeInfo.Server;
using ESPlus.Serialization;

namespace ESFramework.Demos.DynamicGroup.Server
{
    public class CustomizeHandler : ICustomizeHandler
    {
        private ICustomizeController customizeController;
        private DynamicGroupManager groupManager;
        public void Initialize(DynamicGroupManager _groupManager, ICustomizeController controller)
        {
            this.groupManager = _groupManager;
            this.customizeController = controller;
        }

        /// <summary>
        /// Information types that match none of the branches below are ignored without error.
        /// </summary>
        public void HandleInformation(string sourceUserID, int informationType, byte[] info)
        { 
            try
            {
                #region CreateGroup
                if (informationType == GroupInformationTypes.CreateGroup)
                {
                    GroupContract contract = CompactPropertySerializer.Default.Deserialize<GroupContract>(info, 0);
                    // The sender is passed as the creator, but DynamicGroupManager.CreateGroup
                    // does not add it as a member, so it has to join separately.
                    groupManager.CreateGroup(contract.GroupID, sourceUserID); 
                } 
                #endregion CreateGroup
                #region DestroyGroup
                else if (informationType == GroupInformationTypes.DestroyGroup)
                {
                    GroupContract contract = CompactPropertySerializer.Default.Deserialize<GroupContract>(info, 0);
                    groupManager.DestroyGroup(sourceUserID,contract.GroupID);
                } 
                #endregion DestroyGroup
                #region QuitGroup
                else if (informationType == GroupInformationTypes.QuitGroup)
                {
                    GroupContract contract = CompactPropertySerializer.Default.Deserialize<GroupContract>(info, 0);
                    groupManager.QuitGroup(contract.GroupID,sourceUserID);

                    //Notify
                    List<string> members = groupManager.GetGroupMembers(contract.GroupID) ?? new List<string>();
                    // Members are read after the quit, so the leaving user gets no notice. An
                    // unknown group yields an empty list, so nothing is sent.
                    foreach (string member in members)
                    {
                        customizeController.Send(member, GroupInformationTypes.SomeoneQuitGroup, Encoding.UTF8.GetBytes(sourceUserID), true);
                    }
                } 
                #endregion QuitGroup

            }
            catch(Exception)
            {
                throw;
            }
        }

        public byte[] HandleQuery(string sourceUserID, int informationType, byte[] info)
        {
            try
            {
                if (informationType == GroupInformationTypes.JoinGroup)
                {
                    GroupContract contract = CompactPropertySerializer.Default.Deserialize<GroupContract>(info, 0);
                    bool result = groupManager.JoinGroup(contract.GroupID, sourceUserID);
                    if(result)
                    {
                        List<string> members = groupManager.GetGroupMembers(contract.GroupID);
                        foreach(string member in members)
                        {
                            // The joiner is skipped, and every other current member gets
                            // SomeoneJoinGroup.
                            if(member != sourceUserID)
                            customizeController.Send(member,GroupInformationTypes.SomeoneJoinGroup,Encoding.UTF8.GetBytes(sourceUserID),true);

                        }
                    }
                    // The reply is the BitConverter encoding of the flag, which is false when no
                    // group has that ID.
                    return BitConverter.GetBytes(result);
                } 
            }
            catch (Exception)
            {
                throw;
            }

            // Any other query type gets a null reply.
            return null;
        }
    }
}
