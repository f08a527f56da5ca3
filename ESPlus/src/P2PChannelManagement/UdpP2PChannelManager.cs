/*
 * Tracks UDP peer-to-peer channels keyed by destination user ID, using a dedicated UDP server
 * engine whose settings are copied from a TCP master engine. Initialize must run first: it creates
 * that engine once and sends the P2P server three requests for this client's public UDP port. The
 * reply sets publicUdpPort and raises PublicUdpPortReceived. DoP2PConnect sends probe messages to
 * a peer's endpoints, and AddP2PChannel records a channel, raising P2PChannelOpened only for a
 * user ID not already present. Channels are removed when their UDP session closes, when a user
 * goes offline (both raising P2PChannelClosed) or, silently, when this client goes offline.
 */
namespace P2PChannelManagement
{
    using ESBasic;
    using ESBasic.Loggers;
    using ESBasic.ObjectManagement.Managers;
    using ESFramework;
    using ESFramework.Core;
    using ESFramework.Engine.Udp.EnhancedP2P;
    using ESFramework.Engine.Udp.Server;
    using ESPlus.Application.P2PSession;
    using ESPlus.Application.P2PSession.Passive;
    using ESPlus.Core;
    using ESPlus.Serialization;
    using CompactSerialization;
    using App.Reflection;
    using tsZuXjsqEZUajsqccJ;
    using ESFramework.Engine.Udp;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Runtime.Serialization;
    using System.Runtime.Versioning;
    using System.Runtime.CompilerServices;
    using System.Security.Permissions;
    using System.Threading;
    using ESFramework.Engine;
    
    internal class UdpP2PChannelManager : ESFramework.Passive.IP2PChannelManager, IP2PUdpChannelHost
    {
        /// <summary>
        /// Copied onto the enhanced UDP client when Initialize creates the engine.
        /// </summary>
        private bool securityLogEnabled;
        private AgileIPE p2pServerAddress;
        private IUdpServerEngine udpServerEngine;
        private string currentUserID;
        /// <summary>
        /// Compared with a peer's public IP in DoP2PConnect to decide whether only the private
        /// endpoint is probed.
        /// </summary>
        public string localPublicIP;
        /// <summary>
        /// Channel state per destination user ID; send, busy and existence checks all look up this
        /// manager.
        /// </summary>
        private ObjectManager<string, P2PChannelState> channelStateManager = new ObjectManager<string, P2PChannelState>();
        public event CbGeneric<P2PChannelState> P2PChannelOpened;
        public event CbGeneric<P2PChannelState> P2PChannelClosed;
        public event CbGeneric PublicUdpPortReceived;
        private ESFramework.Engine.Tcp.Passive.ITcpPassiveEngine masterEngine;
        /// <summary>
        /// Copied into Enabled of each channel created by AddP2PChannel; SendMessage refuses
        /// disabled channels.
        /// </summary>
        private bool enableChannelWhenEstablished = true;
        private P2PSessionMessageTypeRoom messageTypeRoom = null;
        /// <summary>
        /// SetLogger substitutes an empty logger for null; the constructor assigns its argument
        /// directly.
        /// </summary>
        private IAgileLogger logger = new EmptyAgileLogger();
        /// <summary>
        /// Stays 0 until the server's reply arrives and is reset to 0 by OnSelfOffline.
        /// </summary>
        private int publicUdpPort = 0;
        /// <summary>
        /// The master engine given here or through SetMasterEngine must be set before Initialize,
        /// which copies its contract, dispatcher and buffer settings.
        /// </summary>
        public UdpP2PChannelManager(AgileIPE _p2PServerAddress, ESFramework.Engine.Tcp.Passive.ITcpPassiveEngine masterEngine, P2PSessionMessageTypeRoom room, bool _securityLogEnabled, IAgileLogger logger)
        {
            // Subscribing empty handlers keeps both delegates non-null, so the events can be
            // raised without a null check. Removing these subscriptions would make closing or
            // opening a channel throw.
            this.P2PChannelOpened += new CbGeneric<P2PChannelState>(OnP2PChannelOpened);
            this.P2PChannelClosed += new CbGeneric<P2PChannelState>(OnP2PChannelClosed);
            this.p2pServerAddress = _p2PServerAddress;
            this.masterEngine = masterEngine;
            this.messageTypeRoom = room;
            this.securityLogEnabled = _securityLogEnabled;
            this.logger = logger;
        }
        
        public void SetMasterEngine(ESFramework.Engine.Tcp.Passive.ITcpPassiveEngine engine)
        {
            this.masterEngine = engine;
        }

        public bool EnableChannelWhenEstablished
        {
            get
            {
                return this.enableChannelWhenEstablished;
            }
            set
            {
                this.enableChannelWhenEstablished = value;
            }
        }

        public void SetMessageTypeRoom(P2PSessionMessageTypeRoom room)
        {
            this.messageTypeRoom = room;
        }

        public void SetLogger(IAgileLogger value)
        {
            this.logger = (value == null) ? new EmptyAgileLogger() : value;
        }

        /// <summary>
        /// Reads the engine's port, so it fails with a null reference before Initialize has created
        /// the engine.
        /// </summary>
        public int LocalPortBinding
        {
            get
            {
                return this.udpServerEngine.Port;
            }
        }

        public int GetPublicUdpPort()
        {
            return this.publicUdpPort;
        }

        public IEnhancedUdpClient GetUdpClient()
        {
            return this.udpServerEngine.EnhancedUdpClient;
        }

        public void Initialize(string userID, string publicIP)
        {
            this.currentUserID = userID;
            this.localPublicIP = publicIP;
            // The engine is created only on the first call; later calls just update the user ID
            // and public IP and request the port again.
            if (this.udpServerEngine == null)
            {
                this.udpServerEngine = NetworkEngineFactory.CreateUdpServerEngine();
                this.udpServerEngine.ContractFormatStyle = this.masterEngine.ContractFormatStyle;
                this.udpServerEngine.ContractHelper = this.masterEngine.ContractHelper;
                this.udpServerEngine.EsfLogger = this.logger;
                this.udpServerEngine.MaxMessageSize = this.masterEngine.MaxMessageSize;
                this.udpServerEngine.MessageDispatcher = this.masterEngine.MessageDispatcher;
                // Port 0 is set here; LocalPortBinding reads the resulting port back from the
                // engine.
                this.udpServerEngine.Port = 0;
                this.udpServerEngine.SocketReceiveBuffSize = this.masterEngine.SocketReceiveBuffSize;
                this.udpServerEngine.SocketSendBuffSize = this.masterEngine.SocketSendBuffSize;
                this.udpServerEngine.UseEnhancedUdp = true;
                this.udpServerEngine.MessageReceived += new CbGeneric<IMessage>(this.OnMessageReceived);
                this.udpServerEngine.Initialize();
                this.udpServerEngine.EnhancedUdpClient.SecurityLogEnabled = this.securityLogEnabled;
                // Session closures reported by the enhanced client drive OnUdpSessionClosed, which
                // drops the matching channel.
                this.udpServerEngine.EnhancedUdpClient.UdpSessionClosed += new CbGeneric<IPEndPoint, SessionClosedCause>(this.OnUdpSessionClosed);
            }
            // Runs on every Initialize call, even when the engine already existed.
            this.RequestPublicUdpPort();
        }

        private void RequestPublicUdpPort()
        {
            // Without a P2P server address no request is sent and publicUdpPort stays 0.
            if (this.p2pServerAddress != null)
            {
                IPlusContractHelper contractHelper = (IPlusContractHelper) this.masterEngine.ContractHelper;
                IMessage message = contractHelper.CreateMessage<NullBodyContract>(this.currentUserID, this.messageTypeRoom.GetMyPublicUdpPort, null, StringDecoder.DecodeBase64Utf16("XwAwAA=="));
                // The same request is sent three times because UDP datagrams can be lost; every
                // reply is handled the same way in OnMessageReceived.
                for (int i = 0; i < 3; i++)
                {
                    this.udpServerEngine.SendMessageToClient(this.p2pServerAddress.IPEndPoint, message, ActionTypeOnChannelIsBusy.Continue);
                }
            }
        }

        /// <summary>
        /// Finds the first channel whose destination equals the closed endpoint; an endpoint with
        /// no channel, such as the P2P server's, changes nothing.
        /// </summary>
        private void OnUdpSessionClosed(IPEndPoint endPoint, SessionClosedCause cause)
        {
            string destUserID = null;
            foreach (P2PChannelState candidate in this.channelStateManager.GetAll())
            {
                if (candidate.DestIPE.Equals(new AgileIPE(endPoint)))
                {
                    destUserID = candidate.DestUserID;
                    break;
                }
            }
            if (destUserID != null)
            {
                P2PChannelState state = this.channelStateManager.Get(destUserID);
                this.channelStateManager.Remove(destUserID);
                this.P2PChannelClosed(state);
            }
        }

        private void OnMessageReceived(IMessage message)
        {
            try
            {
                // Only the public-port reply is handled here; any other message type is ignored by
                // this method.
                if (message.Header.MessageType == this.messageTypeRoom.GetMyPublicUdpPort)
                {
                    IPlusContractHelper contractHelper = (IPlusContractHelper) this.masterEngine.ContractHelper;
                    ResPublicUdpPortContract contract = contractHelper.ParseBody<ResPublicUdpPortContract>(message);
                    this.publicUdpPort = contract.PublicUdpPort;
                    if (this.PublicUdpPortReceived != null)
                    {
                        this.PublicUdpPortReceived();
                    }
                    // Blocks the thread that delivered the reply for 2 seconds before the session
                    // to the P2P server endpoint is closed.
                    Thread.Sleep(2000);
                    this.GetUdpClient().CloseUdpSession(this.p2pServerAddress.IPEndPoint);
                }
            }
            catch (Exception exception)
            {
                // Exceptions while handling the reply are logged as Serious and not rethrown to
                // the engine.
                this.logger.Log(exception, StringDecoder.DecodeBase64Utf16("RQBTAFAAbAB1AHMALgBBAHAAcABsAGkAYwBhAHQAaQBvAG4ALgBQADIAUABTAGUAcwBzAGkAbwBuAC4AUABhAHMAcwBpAHYAZQAuAFUAZABwAC4AVQBkAHAAQwBoAGEAbgBuAGUAbABNAGEAbgBhAGcAZQByAC4AdQBkAHAAUwBlAHIAdgBlAHIARQBuAGcAaQBuAGUAUAAyAFAAXwBNAGUAcwBzAGEAZwBlAFIAZQBjAGUAaQB2AGUAZAA="), ErrorLevel.Serious);
            }
        }

        public void ShutdownUdpServer()
        {
            this.udpServerEngine.Dispose();
        }

        public void OnSelfOffline()
        {
            // Channels are cleared without raising P2PChannelClosed; OnSelfRebuildSucceed later
            // asks for the public port again.
            this.udpServerEngine.EnhancedUdpClient.CloseAllUdpSession();
            this.channelStateManager.Clear();
            this.publicUdpPort = 0;
        }

        public void OnSelfRebuildSucceed()
        {
            this.RequestPublicUdpPort();
        }

        public Dictionary<string, P2PChannelState> GetP2PChannelState()
        {
            return this.channelStateManager.ToDictionary();
        }

        public P2PChannelState GetP2PChannelState(string userID)
        {
            return this.channelStateManager.Get(userID);
        }

        public void P2PConnect(UserAddressInfo address)
        {
            this.DoP2PConnect(address);
        }

        public void P2PConnectAsyn(UserAddressInfo address)
        {
            // Runs P2PConnect on a thread-pool thread through asynchronous delegate invocation;
            // EndInvoke is never called, so the caller sees neither completion nor exceptions.
            new CbGeneric<UserAddressInfo>(this.P2PConnect).BeginInvoke(address, null, null);
        }

        private void DoP2PConnect(UserAddressInfo address)
        {
            // Does nothing before Initialize or when the peer has no P2P address.
            if (this.udpServerEngine != null && address.P2PAddress != null)
            {
                if (this.localPublicIP == address.P2PAddress.PublicIP)
                {
                    this.SendProbe(address.UserID, new IPEndPoint(IPAddress.Parse(address.P2PAddress.PrivateIP), address.P2PAddress.PrivateUdpPort));
                }
                else
                {
                    // Otherwise the public endpoint is probed first when its port is known (above
                    // 0), and the private endpoint is always probed as well.
                    if (address.P2PAddress.PublicUdpPort > 0)
                    {
                        this.SendProbe(address.UserID, new IPEndPoint(IPAddress.Parse(address.P2PAddress.PublicIP), address.P2PAddress.PublicUdpPort));
                    }
                    this.SendProbe(address.UserID, new IPEndPoint(IPAddress.Parse(address.P2PAddress.PrivateIP), address.P2PAddress.PrivateUdpPort));
                }
            }
        }

        private void SendProbe(string destUserID, IPEndPoint endPoint)
        {
            IPlusContractHelper contractHelper = (IPlusContractHelper) this.udpServerEngine.ContractHelper;
            P2PUdpProbeContract probeContract = new P2PUdpProbeContract(endPoint);
            IMessage message = contractHelper.CreateMessage<P2PUdpProbeContract>(this.currentUserID, this.messageTypeRoom.P2PUdpProbe, probeContract, destUserID);
            // The probe passes through the master engine's outgoing message pipe before the raw
            // UDP send, so it gets the same outbound handling as the master engine's messages.
            IMessage pipedMessage = this.masterEngine.MessageDispatcher.MessagePipe.PipeOutMessage(message);
            this.udpServerEngine.SendMessageToClient(endPoint, pipedMessage, ActionTypeOnChannelIsBusy.Continue);
        }

        public void AddP2PChannel(string userID, AgileIPE _p2PSelfIPE, AgileIPE _destIPE)
        {
            // Timestamped with the local time of creation; Enabled then follows the
            // EnableChannelWhenEstablished setting.
            P2PChannelState state = new P2PChannelState(userID, ProtocolType.Udp, _destIPE, DateTime.Now, true);
            state.Enabled = this.enableChannelWhenEstablished;
            // Checked before Add so that re-adding an existing user stores the new state without
            // raising P2PChannelOpened a second time.
            bool existed = this.channelStateManager.Contains(userID);
            this.channelStateManager.Add(userID, state);
            if (!existed)
            {
                this.P2PChannelOpened(state);
            }
        }

        public void ConnectIfAbsent(UserAddressInfo _destAddressInfo)
        {
            // Peers that already have a channel are not probed again.
            if (!this.channelStateManager.Contains(_destAddressInfo.UserID))
            {
                this.DoP2PConnect(_destAddressInfo);
            }
        }

        public void UserOffline(string userID)
        {
            // An unknown user ID is a no-op; otherwise the UDP session is closed before the state
            // is removed and the close event raised.
            P2PChannelState state = this.channelStateManager.Get(userID);
            if (state != null)
            {
                this.udpServerEngine.EnhancedUdpClient.CloseUdpSession(state.DestIPE.IPEndPoint);
                this.channelStateManager.Remove(userID);
                this.P2PChannelClosed(state);
            }
        }

        public bool IsP2PChannelExist(string userID)
        {
            return this.channelStateManager.Contains(userID);
        }

        public bool? IsChannelBusy(string userID)
        {
            P2PChannelState state = this.GetP2PChannelState(userID);
            if (state == null)
            {
                // Null means no channel exists, as distinct from false for an existing channel
                // that is not busy.
                return null;
            }
            return this.udpServerEngine.EnhancedUdpClient.ChannelIsBusy(state.DestIPE.IPEndPoint);
        }

        public bool SendMessage(string userID, IMessage m, bool post, ActionTypeOnChannelIsBusy busyStrategy)
        {
            P2PChannelState state = this.channelStateManager.Get(userID);
            // Returns false without sending when there is no channel or it is disabled.
            if ((state != null) && state.Enabled)
            {
                try
                {
                    if (post)
                    {
                        this.udpServerEngine.PostMessageToClient(state.DestIPE.IPEndPoint, m, busyStrategy);
                    }
                    else
                    {
                        this.udpServerEngine.SendMessageToClient(state.DestIPE.IPEndPoint, m, busyStrategy);
                    }
                    // Recorded only after the send call returned without throwing.
                    state.MessageSent();
                    return true;
                }
                catch (Exception exception)
                {
                    // A failed send is logged as Serious and reported to the caller as false.
                    this.logger.Log(exception, StringDecoder.DecodeBase64Utf16("RQBTAFAAbAB1AHMALgBBAHAAcABsAGkAYwBhAHQAaQBvAG4ALgBQADIAUABTAGUAcwBzAGkAbwBuAC4AUABhAHMAcwBpAHYAZQAuAFUAZABwAC4AVQBkAHAAQwBoAGEAbgBuAGUAbABNAGEAbgBhAGcAZQByAC4AUwBlAG4AZABNAGUAcwBzAGEAZwBlAA=="), ErrorLevel.Serious);
                }
            }
            return false;
        }

        private static void OnP2PChannelOpened(P2PChannelState state)
        {
        }

        private static void OnP2PChannelClosed(P2PChannelState state)
        {
        }
    }
}
