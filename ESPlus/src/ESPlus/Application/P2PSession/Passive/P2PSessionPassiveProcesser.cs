/*
 * Routes incoming peer-to-peer session messages by type to the UDP or TCP channel manager.
 * Collaborators are injected through write-only setters. The type room, contract helper and
 * session outter are used without null checks, so they must be set before messages arrive. Either
 * channel manager may stay null, and then its messages are just ignored. Every branch returns
 * null, so no reply message is ever produced.
 */
using System;
using ESFramework.Core;
using ESFramework;
using ESPlus.Core;
using System.Net;
using ESPlus.Application.P2PSession;
using ESPlus.Application.P2PSession.Passive;
using ESPlus.Application.P2PSession.Passive.Tcp;
using ESPlus.Application.P2PSession.Passive.Udp;

namespace ESPlus.Application.P2PSession.Passive
{
    public class P2PSessionPassiveProcesser:IMessageProcesser
    {
        /// <summary>
        /// Null means UDP P2P is not in use; each UDP branch checks this before calling it.
        /// </summary>
        private UdpChannelManager udpChannelManager;
        public UdpChannelManager UdpChannelManager
        {
            set { this.udpChannelManager = value; }
        }

        private TcpChannelManager tcpChannelManager;
        public TcpChannelManager TcpChannelManager
        {
            set { this.tcpChannelManager = value; }
        }

        P2PSessionMessageTypeRoom messageTypeRoom = null;
        public P2PSessionMessageTypeRoom P2PSessionMessageTypeRoom
        {
            set { this.messageTypeRoom = value; }
        }

        IPlusContractHelper contractHelper;
        public IPlusContractHelper PlusContractHelper
        {
            set { this.contractHelper = value; }
        }

        IP2PSessionOutter p2pSessionOutter;
        public IP2PSessionOutter P2PSessionOutter
        {
            set { this.p2pSessionOutter = value; }
        }

        #region IMessageProcesser 成员

        /// <summary>
        /// Dereferences messageTypeRoom directly, so calling this before the room is set throws.
        /// </summary>
        public bool CanProcess(int messageType)
        {
            return messageTypeRoom.Contains(messageType);
        }

        public IMessage ProcessMessage(IMessage reqMsg)
        {
            if (reqMsg.Header.MessageType == messageTypeRoom.P2PUdpProbe)
            {
                // The parsed EndingIPE is passed on as the peer's stated endpoint, alongside the
                // address the packet actually came from.
                P2PUdpProbeContract c = contractHelper.ParseBody<P2PUdpProbeContract>(reqMsg);
                IPEndPoint ipe = reqMsg.SourceAddress.Ipe;
                this.p2pSessionOutter.ReceiveP2PProbeFrom(reqMsg.Header.UserID, new AgileIPE(ipe), c.EndingIPE);
                UserAddressInfo ai = this.p2pSessionOutter.GetUserData(reqMsg.Header.UserID);
                if (ipe.Address.ToString() == ai.P2PAddress.PublicIP)//与服务器判断的公网IP地址一致，此时需要修改端口。
                {
                    ai.P2PAddress.PublicUdpPort = ipe.Port;//使用在打洞消息中指定的端口
                }                
                if (this.udpChannelManager != null)
                {
                    // Receives the address info just adjusted above, so the port correction must
                    // happen first.
                    this.udpChannelManager.OnReceiveP2PProbeFrom(ai);
                }                
                // A probe needs no reply message, so null is returned.
                return null;
            }
            else if (reqMsg.Header.MessageType == messageTypeRoom.UdpP2PHeartBeat)
            {                
                if (this.udpChannelManager != null)
                {
                    this.udpChannelManager.OnReceiveUdpP2PHeartBeatFrom(reqMsg.Header.UserID);                    
                }
                return null;
            }
            else if (reqMsg.Header.MessageType == messageTypeRoom.UdpP2PHeartBeatTimeout)
            {                
                if (this.udpChannelManager != null)
                {
                    this.udpChannelManager.OnUdpP2PHeartBeatTimeout(reqMsg.Header.UserID);                    
                }
                return null;
            }
            else if (reqMsg.Header.MessageType == messageTypeRoom.ReceiveUdpP2PProbe)
            {
                // The notification carries both the source and ending endpoints, which the UDP
                // manager uses to mark the channel to that user complete.
                ReceiveP2PProbeNotifyContract c = contractHelper.ParseBody<ReceiveP2PProbeNotifyContract>(reqMsg);
                if (this.udpChannelManager!=null)
                {
                    this.udpChannelManager.P2PChannelCompleted(reqMsg.Header.UserID, c.SourceIPEndPoint, c.EndingIPEndPoint);
                }
                return null;
            }            
            else if (reqMsg.Header.MessageType == messageTypeRoom.InviteTcpP2P)//服务端通知受邀方建立tcp
            {
                UserAddressInfo ai = this.p2pSessionOutter.GetUserData(reqMsg.Header.UserID);
                if (this.tcpChannelManager != null)
                {
                    // Starts the connection asynchronously, so this returns before the TCP channel
                    // exists.
                    this.tcpChannelManager.P2PConnectAsyn(ai);
                }
                return null;
            }
            else if (reqMsg.Header.MessageType == messageTypeRoom.InviteUdpP2P)//服务端通知受邀方建立udp
            {
                UserAddressInfo ai = this.p2pSessionOutter.GetUserData(reqMsg.Header.UserID);
                if (this.udpChannelManager != null)
                {
                    this.udpChannelManager.P2PConnectAsyn(ai);
                }
                return null;
            }
            // A type that passes CanProcess but matches no branch is silently dropped.
            return null;
        }

        #endregion
    }
}
