/*
 * Sends P2P room requests to a server user through an IMessageTransceiver. Each message is built
 * with an IPlusContractHelper, and its type code comes from a P2PSessionMessageTypeRoom. The
 * transceiver, helper and type room come either from the three-argument constructor or from the
 * setters after the parameterless one, and all three must be set before any send method runs.
 * Every message is addressed to the user ID given to SetServerAddress, which is the empty string
 * until that call. Requests that need an answer use Commit and parse the reply body, while invites
 * and probe notices go out through CommitToServer and return nothing.
 */
using System.Net;
using ESFramework;
using ESFramework.Core;
using ESFramework.Passive;
using ESFramework.Server.UserManagement;
using ESPlus.Application.P2PSession;
using ESPlus.Core;

namespace App.P2PRoom
{
    /// <summary>
    /// 用于降低Manager层对网络引擎的直接依赖.
    /// </summary>
    class P2PRoomClient : P2PAddressManager
    {
        #region 私有变量
        /// <summary>
        /// 网络工具
        /// </summary>
        private IMessageTransceiver transceiver = null;

        /// <summary>
        /// 消息帮助者
        /// </summary>
        private IPlusContractHelper contractHelper = null;

        /// <summary>
        /// 消息类型管理
        /// </summary>
        private P2PSessionMessageTypeRoom msgTypeRoom = null;
        #endregion

        public P2PRoomClient() { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="transceiver"></param>
        /// <param name="helper"></param>
        /// <param name="room"></param>
        public P2PRoomClient(IMessageTransceiver transceiver, IPlusContractHelper helper, P2PSessionMessageTypeRoom room)
        {
            this.transceiver = transceiver;
            this.contractHelper = helper;
            this.msgTypeRoom = room;
        }

        /// <summary>
        /// 是否配置有服务器地址
        /// </summary>
        private bool serverSetted = false;
           
        /// <summary>
        /// 服务器地址
        /// </summary>
        private string serverUserID = "";

        #region IP2PNetwork 成员
        /// <summary>
        /// Reports only whether SetServerAddress has been called, not whether the stored ID is
        /// non-empty.
        /// </summary>
        public bool IsUserIdSet()
        {
            return this.serverSetted;
        }

        public void SetServerAddress(string serverUserID)
        {
            this.serverUserID = serverUserID;
            this.serverSetted = true;
        }

        public void SetTransceiver(IMessageTransceiver transceiver)
        {
            this.transceiver = transceiver;
        }

        public void SetContractHelper(IPlusContractHelper helper)
        {
            this.contractHelper = helper;
        }

        public void SetMessageTypes(P2PSessionMessageTypeRoom room)
        {
            this.msgTypeRoom = room;
        }


        /// <summary>
        /// No reply is read here: the message goes through Send with false and Continue for a busy
        /// channel, so the method returns once Send does.
        /// </summary>
        public void SendLogon(P2PAddress serverSideP2PAddress)
        {
            P2PLogonContract contract = new P2PLogonContract(serverSideP2PAddress);
            IMessage msg = this.contractHelper.CreateMessage<P2PLogonContract>(this.serverUserID, this.msgTypeRoom.P2PLogon, contract, StringDecoder.DecodeBase64Utf16("XwAwAA=="));
            this.transceiver.Send(msg, false, ActionTypeOnChannelIsBusy.Continue);
        }

        public UserAddressInfo RequestUserData(string destUserID)
        {
            ReqUserDataContract contract = new ReqUserDataContract(destUserID);
            IMessage reqMsg = this.contractHelper.CreateMessage<ReqUserDataContract>(this.serverUserID, this.msgTypeRoom.ReqUserData, contract);
            // Commit is given the request's own message type alongside the request, and its return
            // value is parsed as the reply; the parsed ResUserDataContract is handed back directly
            // as the UserAddressInfo.
            IMessage resMsg = this.transceiver.Commit(reqMsg, this.msgTypeRoom.ReqUserData);
            ResUserDataContract res = this.contractHelper.ParseBody<ResUserDataContract>(resMsg);

            return res;
        }

        public void SendTcpInvite(string destUserID)
        {
            // The invite has no body; the target is given only by destUserID in CreateMessage, and
            // the method differs from SendUdpInvite only in message type.
            IMessage msg = this.contractHelper.CreateMessage<NullBodyContract>(this.serverUserID, this.msgTypeRoom.InviteTcpP2P, null, destUserID);
            this.transceiver.CommitToServer(msg, null);
        }

        public void SendUdpInvite(string destUserID)
        {
            IMessage msg = this.contractHelper.CreateMessage<NullBodyContract>(this.serverUserID, this.msgTypeRoom.InviteUdpP2P, null, destUserID);
            this.transceiver.CommitToServer(msg, null);
        }

        public IPEndPoint GetPublicEndPoint()
        {
            IMessage requestMsg = this.contractHelper.CreateMessage(this.serverUserID, this.msgTypeRoom.GetMyPublicIPE);
            IMessage responseMsg = this.transceiver.Commit(requestMsg, this.msgTypeRoom.GetMyPublicIPE);
            PublicIPEResponseContract contract = this.contractHelper.ParseBody<PublicIPEResponseContract>(responseMsg);

            // IPAddress.Parse throws FormatException if the reply's IP is not a valid address; the
            // endpoint pairs that IP with the public TCP port from the same reply.
            return new IPEndPoint(IPAddress.Parse(contract.IP), contract.PublicTcpPort);
        }

        public void NotifyUdpProbe(string destUserID, AgileIPE clientAgileIPE, AgileIPE serverTcpAgileIPE)
        {
            // Both endpoints travel in the message body, while destUserID is passed to
            // CreateMessage for routing, as in the invites.
            IMessage msg = this.contractHelper.CreateMessage<ReceiveP2PProbeNotifyContract>(this.serverUserID,
                this.msgTypeRoom.ReceiveUdpP2PProbe, new ReceiveP2PProbeNotifyContract(clientAgileIPE, serverTcpAgileIPE), destUserID);
            this.transceiver.CommitToServer(msg, null);
        }
        #endregion
    }
}
