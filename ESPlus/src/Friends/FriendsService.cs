/*
 * Answers friend-list queries by sending a request through the transceiver and parsing the reply,
 * and passes friend online and offline notices on to subscribers as events. The type room,
 * contract helper and transceiver are injected through setters, and Initialize supplies the
 * account name used as the sender. All of them must be set before GetFriends or
 * GetAllOnlineFriends is called, because the private query reads them without checks.
 * GetIsInitialized only reports whether Initialize has run.
 */
using System.Collections.Generic;
using ESBasic;
using ESFramework;
using ESPlus.Core;
using ESPlus.Application.Friends;
using ESFramework.Core;
using ESFramework.Passive;
using ESPlus.Application.Friends.Passive;


namespace Friends
{
    internal class FriendsService:IFriendsOutter
    {
        #region IFriendsOutter 成员

        public event CbGeneric<string> FriendConnected;

        public event CbGeneric<string> FriendOffline;

        public bool GetIsInitialized()
        {
            return this._isAuthenticationSucceed;
        }
        public void Initialize(string selfAccount)
        {
            this._selfAccount = selfAccount;
            // This is the only place the flag is set, and nothing shown clears it, so once
            // Initialize has run GetIsInitialized stays true.
            this._isAuthenticationSucceed = true;
        }
        #endregion

        bool _isAuthenticationSucceed = false;
        /// <summary>
        /// Starts empty, so a query made before Initialize is sent with an empty sender account.
        /// </summary>
        string _selfAccount = "";
        FriendsMessageTypeRoom _messageTypeRoom = null;
        IPlusContractHelper _plusContractHelper = null;
        IMessageTransceiver _messageTransceiver = null;


        #region ComeFrom Dependency Injection

        public void SetMessageTypeRoom(FriendsMessageTypeRoom dep)
        {
            this._messageTypeRoom = dep;
        }

        public void SetContractHelper(IPlusContractHelper dep)
        {
            this._plusContractHelper = dep;
        }

        public void SetMessageTransceiver(IMessageTransceiver dep)
        {
            this._messageTransceiver = dep;
        }

        #endregion
      
        #region IFriendsOutter 成员

        public List<string> GetAllOnlineFriends()
        {
            // The group name is null and getAll is true, so the request is not limited to one
            // group.
            return this.GetFriends(null, true);
        }

        public List<string> GetFriends(string groupName)
        {
            return this.GetFriends(groupName, false);
        }
        private List<string> GetFriends(string groupName, bool getAll)
        {
            ReqFriendsContract req = new ReqFriendsContract(getAll, groupName);
            // The GetFriends message type is used both to build the request and as the type passed
            // to Commit, which returns the response message parsed below.
            IMessage reqMsg = this._plusContractHelper.CreateMessage<ReqFriendsContract>(this._selfAccount, this._messageTypeRoom.GetFriends, req);
            IMessage resMsg = this._messageTransceiver.Commit(reqMsg, this._messageTypeRoom.GetFriends);
            ResFriendsContract resFriends = this._plusContractHelper.ParseBody<ResFriendsContract>(resMsg);
            // The user list is returned exactly as it was parsed from the reply, with no copy and
            // no null check.
            return resFriends.UserList;
        }

        #endregion
        #region ComeFrom Internal Call
        internal void RaiseFriendConnected(string s)
        {
            // The null check skips raising the event when nobody has subscribed.
            if (this.FriendConnected != null)
            {
                this.FriendConnected(s);
            }
        }
        internal void RaiseFriendOffline(string s)
        {
            if (this.FriendOffline != null)
            {
                this.FriendOffline(s);
            }
        }

       
        #endregion
    }
}
