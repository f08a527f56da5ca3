/*
 * Hosts a TCP server for P2P room traffic, built from the settings of an existing passive engine,
 * and reports users coming online and going offline through two events. The public Initialize
 * stores the port, passive engine and message type room. The private Initialize then creates a new
 * server engine, copies the passive engine's properties into it and wires a TcpUserManager, whose
 * connect and disconnect events are relayed to UserConnected and UserIDDisconnected. The server is
 * its own message verifier, binding each connection to a user ID through a channel test message.
 * Sends, disconnects and busy checks look up the user's address and do nothing, or return null,
 * for unknown users.
 */
using ESFramework.Server;
using ESFramework.Server.UserManagement;
using ESFramework.Engine;
using ESFramework.Engine.Tcp.Server;
using ESPlus.Application.P2PSession;
using ESFramework.Core;
using System.Net;
using ESFramework.Engine.Tcp.Passive;
using ESFramework;
using ESBasic.Helpers;
using ESBasic;

namespace App.TcpRoom
{
    /// <summary>
    /// P2P服务器
    /// </summary>
    class TcpRoomServer : IMessageVerifier // IP2PServer
    {
        /// <summary>
        /// The empty handlers let the Fire methods raise the events without a null check even when
        /// nobody has subscribed.
        /// </summary>
        public TcpRoomServer()
        {
            this.p2pSessionMessageTypeRoom = null;

            this.UserConnected += delegate { };
            this.UserIDDisconnected += delegate { };
        }

        #region 私有变量
             
        private ITcpPassiveEngine tcpPassiveServer;
              
        private ITcpServerEngine tcpServer; 
        /// <summary>
        /// 虽然TcpServerEngine已经提供了对象管理功能, 但其实UserManager可以自动将消息发送到客户端, 不
        /// 必只限于原路返回, 因而要比ITcpServerEngine提供了更大的自由度.
        /// 
        /// 另外ITcpServerEngine自带的对象管理功能也没有TcpUserManager的事件机制
        /// </summary>
        private TcpUserManager tcpUserManager;
               
        /// <summary>
        /// Null until the public Initialize stores the caller's room; VerifyMessage needs it to
        /// recognise channel test messages.
        /// </summary>
        private P2PSessionMessageTypeRoom p2pSessionMessageTypeRoom;

        private int port;
        #endregion

        #region IP2PServer 成员

        public event CbGeneric<string, IPEndPoint> UserConnected;

        public event CbGeneric<string> UserIDDisconnected;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="port"></param>
        /// <param name="server"></param>
        /// <param name="p2pSessionMessageTypeRoom"></param>
        public void Initialize(int port, ITcpPassiveEngine server, P2PSessionMessageTypeRoom p2pSessionMessageTypeRoom)
        {
            this.port = port;
            this.tcpPassiveServer = server;
            this.p2pSessionMessageTypeRoom = p2pSessionMessageTypeRoom;

            this.Initialize();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Initialize()
        {
            // A fresh engine and user manager are built on every call, so Restart after Stop
            // yields a new server; properties are copied before Port is assigned, so the stored
            // port overrides any copied Port.
            this.tcpServer = NetworkEngineFactory.CreateTcpServerEngine(this.tcpPassiveServer.ContractFormatStyle);
            ReflectionHelper.CopyProperty(this.tcpPassiveServer, this.tcpServer);
            this.tcpServer.Port = this.port;
            this.tcpServer.IPAddress = null;
 
            tcpUserManager = new TcpUserManager();
            tcpUserManager.RelogonMode = RelogonMode.Reject;
            tcpUserManager.HeartbeatTimeoutInSecs = 0; //永不引发超时
            tcpUserManager.TcpServerEngine = tcpServer;    //会自动把IServerEngine.UserManager设置为此对象
            tcpUserManager.SomeOneConnected += new CbGeneric<UserData>(this.FireUserIDOnLine);
            tcpUserManager.SomeOneDisconnected += new CbGeneric<UserData, DisconnectedType>(this.FireOnLineUserIDDisconnected);
            tcpUserManager.Initialize();

            // The verifier is attached before tcpServer.Initialize, so every message the engine
            // accepts passes through VerifyMessage.
            this.tcpServer.MessageVerifier = this;
            this.tcpServer.PassiveServer = true;
            tcpServer.Initialize();
        }
       
        private void FireOnLineUserIDDisconnected(UserData userData, DisconnectedType type)
        {
            this.UserIDDisconnected(userData.UserID);
        }

        private void FireUserIDOnLine(UserData userData)
        {
            this.UserConnected(userData.UserID, userData.Address);
        }

        /// <summary>
        /// 释放Tcp服务器
        /// </summary>
        public void Dispose()
        {
            this.tcpServer.Dispose();
        }

        /// <summary>
        /// 关闭所有连接并停止Tcp服务器
        /// </summary>
        public void Stop()
        {
            // Unlike Dispose, Stop closes every client connection before releasing the engine.
            this.tcpServer.CloseAllConnection();
            this.tcpServer.Dispose();
        }

        /// <summary>
        /// 重启服务器. 因为总是调用的时候传入最新设置的tcpPassiveServer, 因而不必传入tcpPassiveServer.
        /// </summary>
        public void Restart()
        {
            // Reuses the port, passive engine and type room stored by the public Initialize, which
            // must therefore have run first.
            Initialize();
        }

        /// <summary>
        /// 关闭指定用户的连接
        /// </summary>
        /// <param name="userID"></param>
        public void DisconnectUser(string userID)
        {
            IPEndPoint address = this.tcpUserManager.GetUserAddress(userID);
            if (null == address)
            {
                return;
            }
            this.tcpServer.CloseOneConnection(address, DisconnectedType.Passive);
        }

        /// <summary>
        /// 指定用户是否忙
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public bool? GetChannelBusy(string userID)
        {

            // Null means the user has no known address, which callers can tell apart from a false
            // not-busy answer.
            IPEndPoint address = this.tcpUserManager.GetUserAddress(userID);
            if (null == address)
            {
                return null;
            }
            return this.tcpServer.ChannelIsBusy(address);
        }

        /// <summary>
        /// 判断用户是否在线
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public bool IsUserOnline(string userID)
        {
            return this.tcpUserManager.IsUserOnLine(userID);
        }

        /// <summary>
        /// 向指定用户发送消息
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="msg"></param>
        /// <param name="fullSend"></param>
        /// <param name="busyStyle"></param>
        public void SendToUser(string userID, IMessage msg, bool fullSend, ActionTypeOnChannelIsBusy busyStyle)
        {
            IPEndPoint address = this.tcpUserManager.GetUserAddress(userID);
            if (null == address)
            {
                return;
            }

            // fullSend selects PostMessageToClient, otherwise SendMessageToClient is used;
            // busyStyle is passed through to either one.
            if (fullSend)
            {
                this.tcpServer.PostMessageToClient(address, msg, busyStyle);
            }
            else
            {
                this.tcpServer.SendMessageToClient(address, msg, busyStyle);
            }
        }
        #endregion

        #region IMessageVerifier 成员

        /// <summary>
        /// 验证是否为合法的请求
        /// </summary>
        /// <param name="connectionAddress"></param>
        /// <param name="connectionBoundState"></param>
        /// <param name="reqMsg"></param>
        /// <returns></returns>
        public bool VerifyMessage(IPEndPoint connectionAddress, ConnectionBoundState connectionBoundState, IMessage reqMsg)
        {
            // On an unbound connection only the channel test is accepted, so that is the first
            // message let through. It binds the connection to the user ID in its header, and later
            // messages on a bound connection pass without further checks.
            if (connectionBoundState == ConnectionBoundState.Unbound && reqMsg.Header.MessageType != this.p2pSessionMessageTypeRoom.TcpP2PChannelTest)
            {
                return false;
            }

            if (connectionBoundState == ConnectionBoundState.Unbound)
            {
                this.tcpServer.BindConnection(connectionAddress, reqMsg.Header.UserID);
            }
            return true;
        }

        #endregion
    }
}
