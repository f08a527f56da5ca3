/*
 * Handles group operations for the current user: it fetches a group's member list and broadcasts
 * content to a group through the server. It also exposes three events that other code in the
 * assembly raises through the internal Raise methods. Initialize records the creator ID used as
 * the sender of each message, and MessageTypes, ContractHelper and Transceiver must be set before
 * GetGroupMembers or Broadcast run.
 */
using System;
using ESBasic;
using ESFramework;
using ESFramework.Core;
using ESFramework.Passive;
using ESPlus.Application.Group;
using ESPlus.Application.Group.Passive;
using ESPlus.Application.P2PSession.Passive;
using ESPlus.Core;

namespace GroupMessaging
{    
    /// <summary>
    /// 群业务门面。
    /// </summary>
    internal class GroupOutter : IGroupOutter
    {
        private GroupMessageTypeRoom messageTypeRoom;

        private IPlusContractHelper plusContractHelper = null;
        private IMessageTransceiver messageTransceiver = null;
        /// <summary>
        /// Starts as an EmptyP2PController and the setter replaces null with a new one, so this
        /// field is never null.
        /// </summary>
        private IP2PController p2pController = new EmptyP2PController();
        private IPassiveEngine tcpEngine;

        ///<summary>
        ///群成员连上后触发。参数为群成员的UserID。
        ///</summary>
        public event CbGeneric<string> GroupmateConnected;

        ///<summary>
        ///群成员下线了。参数为群成员的UserID。
        ///</summary>
        public event CbGeneric<string> GroupmateOffline;

        ///<summary>
        ///收到了群内广播的消息。
        ///</summary>
        public event CbGeneric<string, string, int, byte[]> BroadcastReceived;

        private bool configured = false;
        private String creatorID = "";

        public GroupMessageTypeRoom MessageTypes
        {
            set { this.messageTypeRoom = value; }
        }

        public IPlusContractHelper ContractHelper
        {
            set { this.plusContractHelper = value; }
        }

        public IMessageTransceiver Transceiver
        {
            set { this.messageTransceiver = value; }
        }

        public IP2PController P2PController
        {
            set { this.p2pController = value ?? new EmptyP2PController(); }
        }

        public IPassiveEngine PassiveEngine
        {
            set { this.tcpEngine = value; }
        }

        public bool IsInitialized
        {
            get { return this.configured; }
        }

        public void Initialize(string currentUserID)
        {
            this.creatorID = currentUserID;
            this.configured = true;
        }

        /// <summary>
        /// Each Raise method checks for subscribers first, so raising with no handlers attached
        /// does nothing instead of throwing.
        /// </summary>
        internal void RaiseGroupmateConnected(string userID)
        {
            if (this.GroupmateConnected != null)
            {
                this.GroupmateConnected(userID);
            }
        }

        internal void RaiseGroupmateOffline(string userID)
        {
            if (this.GroupmateOffline != null)
            {
                this.GroupmateOffline(userID);
            }
        }

        internal void RaiseBroadcastReceived(string sourceID, string groupID, int broadcastType, byte[] content)
        {
            if (this.BroadcastReceived != null)
            {
                this.BroadcastReceived(sourceID, groupID, broadcastType, content);
            }
        }

        public Groupmates GetGroupMembers(string groupID)
        {
            // The request and the awaited response both use the GetGroupMembers type. Commit
            // blocks until the reply arrives, and its parsed body is returned.
            IMessage request = this.plusContractHelper.CreateMessage<GroupContract>(this.creatorID, this.messageTypeRoom.GetGroupMembers, new GroupContract(groupID));
            IMessage response = this.messageTransceiver.Commit(request, this.messageTypeRoom.GetGroupMembers);
            return this.plusContractHelper.ParseBody<GroupmatesContract>(response);
        }

        /// <summary>
        /// The action value goes both into the contract and to the transceiver. The message is
        /// addressed to groupID and sent to the server with post set to true.
        /// </summary>
        public void Broadcast(string groupID, int broadcastType, byte[] content, ActionTypeOnChannelIsBusy action)
        {
            BroadcastContract contract = new BroadcastContract(groupID, broadcastType, content, action);
            IMessage message = this.plusContractHelper.CreateMessage<BroadcastContract>(this.creatorID, this.messageTypeRoom.BroadcastByServer, contract, groupID);
            this.messageTransceiver.SendToServer(message, true, action);
        }
    }
}
