/*
 * Server entry point that owns the user manager, message type rooms, one contract helper and the
 * TCP server engine, and builds the controllers and processers around them in Initialize. Each
 * received message goes through OnMessageReceived, which answers Logon itself and otherwise picks
 * one processer and sends any reply back to the sending endpoint. The user manager and TCP engine
 * are linked both ways: a closed connection removes its user, and a user pushed out has its
 * connection closed. GroupManager and ListenIP must be set before Initialize, since they are
 * captured there.
 */
using System.Collections.Generic;
using System.Net;
using ESFramework;
using ESFramework.Core;
using ESFramework.Engine.Tcp.Server;
using ESFramework.Server;
using ESFramework.Server.UserManagement;
using ESPlus.Application.Basic;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Application.CustomizeInfo.Server;
using ESPlus.Application.Group.Server;
using ESPlus.Core;
using ESPlus.Core.Server;

namespace ESPlus.Rapid
{
    /// <summary>
    /// The server: logs users on and passes each custom message on. A Broadcast goes to the other
    /// members of the group it names; a message addressed to the server goes to the custom
    /// handler; any other is relayed to the user it is addressed to.
    /// </summary>
    public class RapidServerEngine
    {
        private PlusContractHelper contractHelper = new PlusContractHelper();
        private BasicMessageTypeRoom basicMessageTypeRoom = new BasicMessageTypeRoom();
        private CustomizeMessageTypeRoom customizeMessageTypeRoom = new CustomizeMessageTypeRoom();
        private GroupMessageTypeRoom groupMessageTypeRoom = new GroupMessageTypeRoom();
        private UserManager userManager = new UserManager();
        private TcpServerEngine serverEngine;
        /// <summary>
        /// CustomizeController and GroupController stay null until Initialize runs.
        /// </summary>
        private CustomizeController customizeController;
        private GroupController groupController;
        private BroadcastMessageProcesser4Discrete broadcastMessageProcesser = new BroadcastMessageProcesser4Discrete();
        private P2PMessageProcesser p2PMessageProcesser = new P2PMessageProcesser();

        /// <summary>
        /// Read at every logon, so a change applies to users who log on afterwards.
        /// </summary>
        private bool useAsP2PServer = false;
        public bool UseAsP2PServer
        {
            get { return useAsP2PServer; }
            set { useAsP2PServer = value; }
        }

        private IGroupManager groupManager = null;
        public IGroupManager GroupManager
        {
            get { return groupManager; }
            set { groupManager = value; }
        }

        private IPAddress listenIP = IPAddress.Any;
        /// <summary>
        /// The address Initialize listens on; any of this machine's by default.
        /// </summary>
        public IPAddress ListenIP
        {
            get { return listenIP; }
            set { listenIP = value; }
        }

        public IUserManager UserManager
        {
            get { return userManager; }
        }

        public ICustomizeController CustomizeController
        {
            get { return customizeController; }
        }

        public IGroupController GroupController
        {
            get { return groupController; }
        }

        public void Initialize(int port, ICustomizeHandler customizeHandler)
        {
            this.basicMessageTypeRoom.Initialize();
            this.customizeMessageTypeRoom.Initialize();
            this.groupMessageTypeRoom.Initialize();
            this.serverEngine = new TcpServerEngine(this.listenIP, port, this.contractHelper);
            // One sender, bound to the user manager and TCP engine, is shared by every controller
            // and processer.
            RegularSender sender = new RegularSender(this.userManager, this.serverEngine);
            this.customizeController = new CustomizeController(customizeHandler, sender, this.contractHelper, this.customizeMessageTypeRoom);
            this.groupController = new GroupController(this.userManager, this.groupManager, sender, this.contractHelper, this.groupMessageTypeRoom);
            // Only the Broadcast type goes to the broadcast processer; the P2P processer is given
            // the whole custom room.
            this.broadcastMessageProcesser.MessageTypeList = new List<int> { this.customizeMessageTypeRoom.Broadcast };
            this.broadcastMessageProcesser.GroupManager = this.groupManager;
            this.broadcastMessageProcesser.RegularSender = sender;
            this.p2PMessageProcesser.MessageTypeRoom = this.customizeMessageTypeRoom;
            this.p2PMessageProcesser.RegularSender = sender;

            this.userManager.SomeOneDisconnected += (user, type) =>
            {
                if (type == DisconnectedType.BeingPushedOut)
                {
                    this.serverEngine.CloseConnection(user.Address);
                }
            };
            this.serverEngine.ConnectionClosed += this.userManager.RemoveUser;
            this.serverEngine.MessageReceived += this.OnMessageReceived;
            // Start comes last, after every handler is attached, so no message is received before
            // routing is wired.
            this.serverEngine.Start();
        }

        private void OnMessageReceived(IPEndPoint address, IMessage msg)
        {
            int messageType = msg.Header.MessageType;
            if (messageType == this.basicMessageTypeRoom.Logon)
            {
                this.Logon(address, msg);
                return;
            }
            // The P2P processer is the default; the Broadcast check comes before the
            // server-destination check, so a Broadcast is never handed to the custom controller.
            IMessageProcesser processer = this.p2PMessageProcesser;
            if (this.broadcastMessageProcesser.CanProcess(messageType))
            {
                processer = this.broadcastMessageProcesser;
            }
            else if (NetServer.IsServerUser(msg.Header.DestUserID))
            {
                processer = this.customizeController;
            }
            // The chosen processer still filters by type, so anything outside the custom room,
            // group room types included, is dropped without reply. Example: type 104 addressed to
            // the server reaches CustomizeController and gets a Response; type 104 to another user
            // goes to the P2P processer.
            if (processer.CanProcess(messageType))
            {
                IMessage reply = processer.ProcessMessage(msg);
                if (reply != null)
                {
                    this.serverEngine.SendMessage(address, reply);
                }
            }
        }

        private void Logon(IPEndPoint address, IMessage msg)
        {
            // A false from AddUser turns into a Failed reply with a cause text; a reply is sent
            // either way.
            bool succeed = this.userManager.AddUser(new UserData(msg.Header.UserID, address));
            // The reply header keeps the request's message ID with source and destination swapped,
            // so it goes from the server back to the user.
            IMessageHeader header = this.contractHelper.CloneAndOverturnSourceDest(msg.Header);
            header.MessageType = this.basicMessageTypeRoom.LogonResponse;
            // GroupEnabled is true whenever a group manager is set.
            ResLogonContract contract = new ResLogonContract(succeed ? LogonResult.Succeed : LogonResult.Failed,
                succeed ? null : "The user is online already.", this.useAsP2PServer, this.groupManager != null, this.useAsP2PServer);
            this.serverEngine.SendMessage(address, this.contractHelper.CreateMessage<ResLogonContract>(header, contract));
        }
    }
}
