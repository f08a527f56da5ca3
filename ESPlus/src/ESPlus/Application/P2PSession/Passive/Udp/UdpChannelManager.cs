/*
 * Manages UDP peer-to-peer channels between clients, borrowing its codec, dispatcher, buffer sizes
 * and server address from a master TCP engine. Initialize builds one UDP server engine and, in the
 * background, sends repeated requests to the server's UDP endpoint until a reply supplies the
 * public UDP port. InnerP2PConnect sends probes to a peer, and P2PChannelCompleted records the
 * channel in p2pChannelStateManager, keyed by the peer's user ID. Outgoing sends look up that map.
 * Channels are removed either by the enhanced UDP client's session-closed event (reliable mode) or
 * by UserOffline, while in plain mode a 5-second cycle engine sends heartbeats through
 * EngineAction.
 */
using System;
using System.Collections.Generic;
using ESBasic.Threading.Engines;
using System.Net.Sockets;
using System.Net;
using ESBasic.ObjectManagement.Managers;
using ESFramework.Core;
using ESBasic.Threading.Application;
using ESFramework.Engine.Udp.Server;
using ESFramework.AgileSocket;
using ESFramework.Engine.Udp.Enhanced;
using System.Threading;
using ESFramework.Engine.Udp;
using ESFramework;
using ESFramework.Utility;
using ESBasic;
using ESFramework.Engine.Tcp.Passive;
using ESPlus.Core;
using ESFramework.Passive;
using ESBasic.Loggers;

namespace ESPlus.Application.P2PSession.Passive.Udp
{
    /// <summary>
    /// 管理者通过Udp方式建立的各个客户端之间的通道。
    /// </summary>
    public class UdpChannelManager : IEngineActor, IP2PChannelManager
    {      
        #region 事件============================

        /// <summary>
        /// P2P通道已经建立。
        /// </summary>
        public event CbGeneric<P2PChannelState> P2PChannelOpened;
        /// <summary>
        /// P2P通道已经关闭。
        /// </summary>
        public event CbGeneric<P2PChannelState> P2PChannelClosed;

        /// <summary>
        /// 获取了公网UDP端口。
        /// </summary>
        public event CbGeneric PublicUdpPortRetrieved;
        /// <summary>
        /// P2P的Udp通道上的心跳超时。
        /// </summary>
        public event CbGeneric<string> UdpP2PHeartBeatTimeouted;

        #endregion

        #region 构造函数============================

        public UdpChannelManager()
        {
            // Also creates the channel map, so every member that reads it can run even before
            // Initialize.
            myHeartBeatChecker = new HeartBeatChecker(2, 10);
            p2pChannelStateManager = new ObjectManager<string, P2PChannelState>(); 

            // The empty handlers keep P2PChannelOpened and P2PChannelClosed non-null, which is why
            // they are raised later without a null check.
            this.P2PChannelOpened += new CbGeneric<P2PChannelState>(_Dumb_P2PChannelOpened);
            this.P2PChannelClosed += new CbGeneric<P2PChannelState>(_Dumb_P2PChannelClosed);
        }

        /// <summary>
        /// Chains to the parameterless constructor so that the heartbeat checker, the channel map
        /// and the empty handlers exist before these fields are assigned.
        /// </summary>
        public UdpChannelManager(ITcpPassiveEngine masterEngine, P2PSessionMessageTypeRoom room,
                                    IAgileLogger logger, bool reliableUdpEnabled)
            : this()
        {
            this.masterTcpEngine = masterEngine;
            this.messageTypeRoom = room;
            this.esfLogger = logger;
            this.reliableUdpEnabled = reliableUdpEnabled;
        }

        #endregion

        #region IP2PChannelManager 成员
        /// <summary>
        /// 用于接受连接的服务器引擎。
        /// 必须在 Initialize 方法之前设置好。
        /// </summary>
        public ITcpPassiveEngine MasterTcpEngine
        {
            set { this.masterTcpEngine = value; }
        }

        /// <summary>
        /// 当收到其他用户的请求后，是否立即建立P2P通道。如果返回为false，则把处理逻辑交给使用者。
        /// </summary>
        public bool EnableChannelWhenEstablished
        {
            get { return enableChannelWhenEstablished; }
            set { enableChannelWhenEstablished = value; }
        }

        /// <summary>
        /// 必须在调用Initialize之前设置好。
        /// </summary>
        public P2PSessionMessageTypeRoom P2PSessionMessageTypeRoom { set { this.messageTypeRoom = value; } }

        /// <summary>
        /// 必须在调用Initialize之前设置。
        /// </summary>
        public IAgileLogger EsfLogger { set { this.esfLogger = value == null ? new EmptyAgileLogger() : value; } }

        /// <summary>
        /// 是否采用增强版Udp。
        /// 必须在调用Initialize之前设置。
        /// </summary>
        public bool UseEnhancedUdp { get { return this.reliableUdpEnabled; } set { this.reliableUdpEnabled = value; } }

        /// <summary>
        /// 用于P2P的Udp端口。在收到P2P请求、发送P2P请求时，本机都会使用该端口进行数据包的接受和发送。
        /// 该端口在 Initialize 方法中创建。
        /// </summary>
        public int LocalPortBinding
        {
            get
            {
                // udpServer is created in Initialize, so reading this before Initialize throws
                // NullReferenceException.
                return udpServer.Port;
            }
        }

        /// <summary>
        /// 用于P2P的公网Udp端口。注意：该端口仅仅用于接收来自登陆服务器 对 该端口 的数据包中所包含的端口信息。
        /// 这个端口号与LocalPortBinding不是同一个端口号，NAT会为该公网端口 映射为另一个端口。
        /// </summary>
        public int PublicUdpPort
        {
            get
            {
                // Stays 0 until a GetMyPublicUdpPort reply arrives in udpServer_MessageReceived.
                return this.publicUdpPort;
            }
        }

        /// <summary>
        /// 用于增强版UDP连接。仅当UseEnhancedUdp为true时才有用。
        /// </summary>
        public IEnhancedUdpClient EnhancedUdpClient
        {
            get
            {
                // Like LocalPortBinding, this needs Initialize to have run first.
                return this.udpServer.EnhancedUdpClient;
            }
        }

        /// <summary>
        /// 初始化。必须指定唯一的用户ID。
        /// </summary>
        /// <param name="_currentUserID"></param>
        /// <param name="_privatePort"></param>
        public void Initialize(string _currentUserID, int _privatePort, string _myPublicIP)
        {
            // User ID and addresses are updated on every call, but the UDP engine is built only on
            // the first call. A repeat call just refreshes these values and sends the hole packets
            // again.
            this.currentUserID = _currentUserID;
            
            this.privatePort = _privatePort;
            this.myPublicIP = _myPublicIP;

            if (this.udpServer == null)
            {
                this.udpServer = new UdpServerEngine();
                // masterTcpEngine must already be set, either by the constructor or by
                // MasterTcpEngine, or this line throws.
                this.udpServer.ContractFormatStyle = this.masterTcpEngine.ContractFormatStyle;
                this.udpServer.ContractHelper = this.masterTcpEngine.ContractHelper;
                this.udpServer.EsfLogger = this.esfLogger;
                this.udpServer.MaxMessageSize = this.masterTcpEngine.MaxMessageSize;
                this.udpServer.MessageDispatcher = this.masterTcpEngine.MessageDispatcher;
                this.udpServer.Port = 0;
                this.udpServer.SocketReceiveBuffSize = this.masterTcpEngine.SocketReceiveBuffSize;
                this.udpServer.SocketSendBuffSize = this.masterTcpEngine.SocketSendBuffSize;
                this.udpServer.UseEnhancedUdp = this.reliableUdpEnabled;
                // Every message the engine receives passes through udpServer_MessageReceived,
                // which captures the public port and refreshes peer heartbeats.
                this.udpServer.MessageReceived += new CbGeneric<UserAddress, IMessage>(udpServer_MessageReceived);

                this.udpServer.Initialize();

                // Plain UDP needs its own timer for heartbeats. Reliable mode depends on the
                // enhanced client's session-closed event to detect dead peers.
                if (!this.reliableUdpEnabled)
                {
                    this.heartBeatEngine = new AgileCycleEngine(this);
                    this.heartBeatEngine.DetectSpanInSecs = 5;
                    this.heartBeatEngine.Start();
                    this.myHeartBeatChecker.SomeOneTimeOuted += new CbSimpleStr(myHeartBeatChecker_SomeOneTimeOuted);
                    this.myHeartBeatChecker.Initialize();
                }
                else
                {
                    this.udpServer.EnhancedUdpClient.UdpSessionClosed += new CbGeneric<IPEndPoint, SessionClosedCause>(EnhancedUdpClient_UdpSessionClosed);
                }

                // The server's UDP endpoint is taken to be its TCP address with the port plus one.
                // For example, a TCP port of 4530 gives UDP port 4531.
                this.serverIPE = new IPEndPoint(IPAddress.Parse(this.masterTcpEngine.ServerIPEndPoint.IPAddress), this.masterTcpEngine.ServerIPEndPoint.Port + 1);
            }

            CbSimple cb = new CbSimple(SendUdpHolePacket);
            // Runs asynchronously, because SendUdpHolePacket can sleep for up to about two
            // seconds.
            cb.BeginInvoke(null, null);
        }

        void EnhancedUdpClient_UdpSessionClosed(IPEndPoint arg1, SessionClosedCause arg2)
        {            
            // Only the endpoint is known, so the channel map is scanned for the first state whose
            // endpoint matches. If none matches, nothing is raised.
            string destUserID = null;
            List<P2PChannelState> states = p2pChannelStateManager.GetAll();
            foreach (P2PChannelState state in states)
            {
                if (state.DestIPE.IPEndPoint.Equals(arg1))
                {
                    destUserID = state.DestUserID;
                    break;
                }
            }

            if (destUserID != null)
            {
                P2PChannelState state = p2pChannelStateManager.Get(destUserID);
                p2pChannelStateManager.Remove(destUserID);
                P2PChannelClosed(state);

                // A timeout also raises UdpP2PHeartBeatTimeouted, after the channel has already
                // been removed. Other close causes only raise P2PChannelClosed.
                if (arg2 == SessionClosedCause.UdpSessionTimeOut && this.UdpP2PHeartBeatTimeouted != null)
                {
                    UdpP2PHeartBeatTimeouted(destUserID);
                }
            }
        }

        void myHeartBeatChecker_SomeOneTimeOuted(string obj)
        {
            // Only relays the event. Removing the channel is left to OnUdpP2PHeartBeatTimeout.
            if (this.UdpP2PHeartBeatTimeouted != null)
            {
                UdpP2PHeartBeatTimeouted(obj);
            }
        }

        private void SendUdpHolePacket()
        {
            IPlusContractHelper ch = this.masterTcpEngine.ContractHelper as IPlusContractHelper;
            // Sends at most 10 requests, 200 ms apart, and stops once udpServer_MessageReceived
            // has set publicUdpPort above 0 on another thread. The check comes after the sleep, so
            // at least one send and one wait always happen.
            for (int i = 0; i < 10; i++)
            {
                IMessage msg = ch.CreateMessage<NullBodyContract>(currentUserID, this.messageTypeRoom.GetMyPublicUdpPort, null);

                udpServer.SendMessage(msg, serverIPE);

                Thread.Sleep(200);

                if (this.publicUdpPort > 0)
                    break;
            }
        }               

        private void udpServer_MessageReceived(UserAddress arg1, IMessage arg2)
        {              
            try
            {
                // A reply carrying the public port is recognized by message type. It is parsed,
                // stored and announced through PublicUdpPortRetrieved.
                if (arg2.Header.MessageType == this.messageTypeRoom.GetMyPublicUdpPort)
                {
                    IPlusContractHelper ch = this.masterTcpEngine.ContractHelper as IPlusContractHelper;
                    ResPublicUdpPortContract cn = ch.ParseBody<ResPublicUdpPortContract>(arg2);

                    this.publicUdpPort = cn.PublicUdpPort;

                    if (this.PublicUdpPortRetrieved != null)
                    {
                        this.PublicUdpPortRetrieved();
                    }
                }

                // Any message from a non-server user counts as proof of life and refreshes that
                // user in the heartbeat checker.
                if (!NetServer.IsServerUser(arg2.Header.UserID))
                {
                    myHeartBeatChecker.RegisterOrActivate(arg2.Header.UserID);
                }
            }
            catch (Exception exp)
            {
                // Exceptions are logged and not rethrown, so one bad packet does not reach the
                // engine's receive path.
                esfLogger.Log(exp, LoggerTags.ESPLUS_P2PSESSION_PASSIVE_UDP_CHANNEL_MANAGER_UDPSERVERENGINEP2P_MESSAGERECEIVED, ErrorLevel.High);
            }
        }

        /// <summary>
        /// 关闭。
        /// </summary>
        public void Close()
        {
            // heartBeatEngine exists only in plain UDP mode. udpServer must exist, so Initialize
            // has to have been called first.
            if (this.heartBeatEngine != null)
                this.heartBeatEngine.Stop();
            this.udpServer.Dispose();
        }

        /// <summary>
        /// 自身掉线时调用。
        /// </summary>
        public void OnSelfOffline()
        {
            this.udpServer.Stop();
            // The map is cleared without raising P2PChannelClosed for each channel.
            this.p2pChannelStateManager.Clear();
            this.myHeartBeatChecker.Clear();

            IEnhancedUdpClient ec = this.udpServer.EnhancedUdpClient;
            if (ec != null)
                ec.CloseAllUdpSession();            
        }

        /// <summary>
        /// 掉线后又重新建立了连接。
        /// </summary>
        public void OnSelfRebuildSucceed()
        {
            this.udpServer.Start();
            // Runs synchronously here. Because publicUdpPort keeps any value received earlier, the
            // loop stops after the first send and wait if a port is already known.
            SendUdpHolePacket();
        }

        /// <summary>
        /// 轮询到的P2P信息。
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, P2PChannelState> GetP2PChannelState()
        {
            return this.p2pChannelStateManager.ToDictionary();
        }

        /// <summary>
        /// 获取到目标用户的P2P通道的状态。
        /// </summary>
        /// <param name="destUserID"></param>
        /// <returns></returns>
        public P2PChannelState GetP2PChannelState(string destUserID)
        {
            return this.p2pChannelStateManager.Get(destUserID);
        }

        /// <summary>
        /// P2P连接对方。在UdpBeatSpan事件中调用即可。
        /// </summary>
        /// <param name="destUser"></param>
        public void P2PConnect(UserAddressInfo destUser)
        {
            // Runs on the caller's thread. P2PConnectAsyn is the variant that uses a background
            // delegate.
            InnerP2PConnect(destUser);
        }

        /// <summary>
        /// P2P连接对方。在UdpBeatSpan事件中调用即可。
        /// </summary>
        /// <param name="destUserInfo"></param>
        public void P2PConnectAsyn(UserAddressInfo destUser)
        {
            CbGeneric<UserAddressInfo> cb = new CbGeneric<UserAddressInfo>(P2PConnect);
            cb.BeginInvoke(destUser, null, null);
        }

        private void InnerP2PConnect(UserAddressInfo destUser)
        {
            // Silently does nothing before Initialize, or when the peer has not reported a P2P
            // address.
            if (this.udpServer == null)
                return;

            if (destUser.P2PAddress == null)
                return;

            // If both sides report the same public IP, they are taken to be behind the same NAT,
            // and the peer's private IP and port are used. Otherwise the peer's public IP and
            // public UDP port are targeted.
            if (myPublicIP == destUser.P2PAddress.PublicIP)//表示同一个内网。
            {
                DoInnerP2PConnect(destUser.UserID, new IPEndPoint(
                        IPAddress.Parse(destUser.P2PAddress.PrivateIP), destUser.P2PAddress.PrivateUdpPort));
            }
            else
            {
                DoInnerP2PConnect(destUser.UserID, new IPEndPoint(
                    IPAddress.Parse(destUser.P2PAddress.PublicIP), destUser.P2PAddress.PublicUdpPort));
            }
        }

        /// <summary>
        /// Udp打洞。
        /// </summary>
        /// <param name="destUserID"></param>
        /// <param name="destIPE"></param>
        private void DoInnerP2PConnect(string destUserID, IPEndPoint destIPE)
        {
            IPlusContractHelper ch = this.udpServer.ContractHelper as IPlusContractHelper;
            P2PUdpProbeContract p2pC = new P2PUdpProbeContract(destIPE);
            // The probe carries the target endpoint. It is passed through the master engine's
            // outgoing message pipe before it is sent straight to the peer's endpoint.
            IMessage msg = ch.CreateMessage(
                 currentUserID, this.messageTypeRoom.P2PUdpProbe, p2pC, destUserID);
            IMessage msg2 = this.masterTcpEngine.MessageDispatcher.MessagePipe.PipeOutMessage(msg);
            this.udpServer.SendMessage(msg2, destIPE);
        }

        /// <summary>
        /// P2P连接已经建立。
        /// </summary>
        /// <param name="destUserID"></param>
        /// <param name="source"></param>
        /// <param name="end"></param>
        public void P2PChannelCompleted(string destUserID, AgileIPE source, AgileIPE end)
        {
            //被登陆服务器踢下线的时候，服务器TCP通道的伙伴用户就会触发两次OP2PChannelCompleted事件，
            //导致引擎工作线程内部出现异常。
            P2PChannelState state = new P2PChannelState(destUserID, ESFramework.Core.ProtocolType.Udp, end, DateTime.Now,
                this.reliableUdpEnabled);
            // A new channel is disabled when EnableChannelWhenEstablished is false, and
            // SendMessage refuses disabled channels until the user enables them.
            state.Enabled = this.enableChannelWhenEstablished;
            // Add runs either way, but P2PChannelOpened is raised only when the user had no entry
            // before, so a repeat completion does not announce the channel twice.
            bool exist = this.p2pChannelStateManager.Contains(destUserID);
            this.p2pChannelStateManager.Add(destUserID, state);
            if (!exist)
                P2PChannelOpened(state);
        }

        /// <summary>
        /// 有人向本机发来了P2P连接请求。
        /// </summary>
        /// <param name="destUser"></param>
        public void OnReceiveP2PProbeFrom(UserAddressInfo destUser)
        {
            // Answers an incoming probe with a probe of its own, but only when no channel to that
            // user exists yet.
            if (!this.p2pChannelStateManager.Contains(destUser.UserID))
                InnerP2PConnect(destUser);            
        }

        /// <summary>
        /// 对象掉线时执行。
        /// </summary>
        /// <param name="userID"></param>
        public void UserOffline(string userID)
        {
            P2PChannelState state = this.p2pChannelStateManager.Get(userID);
            // An unknown user is a no-op, so no Closed event fires for users without a channel.
            if (state == null)
                return;

            // The enhanced client is present only in reliable mode. Its session to the peer is
            // closed before the state is removed and P2PChannelClosed is raised.
            IEnhancedUdpClient ec = this.udpServer.EnhancedUdpClient;
            if (ec != null)
                ec.CloseUdpSession(state.DestIPE.IPEndPoint);

            this.p2pChannelStateManager.Remove(userID);
            P2PChannelClosed(state);
        }

        /// <summary>
        /// 与UserID相应的P2P通道是否存在.
        /// </summary>
        /// <param name="destUserID"></param>
        /// <returns></returns>
        public bool IsP2PChannelExist(string destUserID)
        {
            return this.p2pChannelStateManager.Contains(destUserID);
        }

        /// <summary>
        /// 收到Udp P2P心跳时调用。
        /// </summary>
        /// <param name="destUserID"></param>
        public void OnReceiveUdpP2PHeartBeatFrom(string destUserID)
        {           
            myHeartBeatChecker.RegisterOrActivate(destUserID);
        }

        /// <summary>
        /// Udp P2P心跳超时时，关闭相应的P2P通道。
        /// </summary>
        /// <param name="destUserID"></param>
        public void OnUdpP2PHeartBeatTimeout(string destUserID)
        {
            UserOffline(destUserID);
        }

        /// <summary>
        /// 目标用户是否繁忙。仅reliableUdpEnabled==true时有效。
        /// </summary>
        /// <param name="destUserID"></param>
        /// <returns></returns>
        public bool? ChannelIsBusy(string destUserID)
        {
            // Returns null when busy status cannot be known, either because reliable UDP is off or
            // because no channel to the user exists.
            if (!this.reliableUdpEnabled)
                return null;

            P2PChannelState state = this.GetP2PChannelState(destUserID);
            if (state == null)
                return null;

            return this.udpServer.EnhancedUdpClient.ChannelIsBusy(state.DestIPE.IPEndPoint);
        }

        /// <summary>
        /// 发送消息。
        /// </summary>
        /// <param name="destUserID"></param>
        /// <param name="msg"></param>
        public bool SendMessage(string destUserID, IMessage msg, bool useReliableP2PChannel)
        {
            // Returns false when reliable delivery is requested but reliable UDP is off. Beyond
            // this check, the flag does not change how the message is sent.
            if (useReliableP2PChannel && !this.reliableUdpEnabled)
                return false;

            P2PChannelState state = this.p2pChannelStateManager.Get(destUserID);
            // Missing or disabled channels return false without sending anything.
            if (state == null || !state.Enabled)
                return false;

            try
            {
                this.udpServer.SendMessage(msg, state.DestIPE.IPEndPoint);
                // Records the send on the channel state only after udpServer.SendMessage returns
                // without throwing.
                state.MessageSent();
                return true;
            }
            catch (Exception exp)
            {
                this.esfLogger.Log(exp, LoggerTags.ESPLUS_P2PSESSION_PASSIVE_UDP_CHANNEL_MANAGER_SENDMESSAGE, ErrorLevel.High);
                return false;
            }
        }

        #endregion

        #region IEngineActor 成员
        /// <returns>表示引擎是否使用正常。</returns>
        public bool EngineAction()
        {
            try
            {
                IPlusContractHelper ch = this.udpServer.ContractHelper as IPlusContractHelper;
                // Called by the cycle engine in plain UDP mode. The unpiped heartbeat goes to the
                // server's UDP endpoint, and a piped copy goes to each channel through
                // SendMessage, which skips disabled channels.
                IMessage msgHeartBeat = ch.CreateMessage<NullBodyContract>(
                       currentUserID, this.messageTypeRoom.UdpP2PHeartBeat, null, string.Empty);

                udpServer.SendMessage(msgHeartBeat, serverIPE);                
                IMessage innerMsgHeartBeat = this.masterTcpEngine.MessageDispatcher.MessagePipe.PipeOutMessage(msgHeartBeat);
                foreach (string userID in p2pChannelStateManager.GetKeyList())
                {
                    SendMessage(userID, innerMsgHeartBeat, false);
                }
            }
            catch
            {                
                // Returns true even on failure, so the cycle engine keeps running and the next
                // cycle tries again.
                return true;
            }

            return true;
        }

        #endregion        

        #region Members=============================

        /// <summary>
        /// Server TCP address with port plus one, set once in Initialize and used for hole packets
        /// and server heartbeats.
        /// </summary>
        private IPEndPoint serverIPE;
        private IHeartBeatChecker myHeartBeatChecker;

        private AgileCycleEngine heartBeatEngine;

        private UdpServerEngine udpServer;
        private string currentUserID;
        private int privatePort;
        /// <summary>
        /// Compared with a peer's reported public IP to choose between its private and public
        /// endpoint.
        /// </summary>
        public string myPublicIP;        

        //因为使用者可以移除掉相应的P2PChannel
        ObjectManager<string, P2PChannelState> p2pChannelStateManager; //用于保存P2P通道的变化，外部通过轮询来感知P2P通道的状态。

        private ITcpPassiveEngine masterTcpEngine;
        private bool enableChannelWhenEstablished = true;
        private P2PSessionMessageTypeRoom messageTypeRoom = null;
        private IAgileLogger esfLogger = new EmptyAgileLogger();
        private bool reliableUdpEnabled = false;
        /// <summary>
        /// Zero means no public-port reply has been received yet, and the retry loop in
        /// SendUdpHolePacket tests for a value above 0.
        /// </summary>
        private int publicUdpPort = 0;

        #endregion

        #region 事件处理=========================================        
        /// <summary>
        /// Intentionally empty, so that the channel events always have at least one handler.
        /// </summary>
        private void _Dumb_P2PChannelOpened(P2PChannelState state)
        {
        }

        private void _Dumb_P2PChannelClosed(P2PChannelState state)
        {
        }
        #endregion       
    }
}
