/*
 * Handles control messages pushed from the server side. Ping requests are answered with an
 * acknowledgement that has an empty body, and push-out and kick-out notices are forwarded to the
 * heartbeat host. CanProcess accepts any type in the basic type room, but ProcessMessage acts on
 * only four of them and returns null in every branch, so it never gives its caller a reply
 * message. The type room, contract helper, transceiver and host must all be injected before
 * messages arrive.
 */
using System;
using System.Linq;
using ESFramework;
using ESFramework.Core;
using ESFramework.Passive;
using ESPlus.Core;
using ESPlus.Application.Basic;
using xrkxS8KNglXBEjwQvO;

namespace ServerPresence
{
    /// <summary>
    /// 处理服务器主动发来的消息
    /// </summary>
    internal class PingMessageProcessor : IMessageProcesser
    {
        #region IMessageProcesser 成员

        public bool CanProcess(int messageType)
        {
            // Reads the injected type room, so SetMessageTypeRoom must run before this processor
            // is asked about any message.
            return _messageTypeRoom.Contains(messageType);
        }
        /// <summary>
        /// 网络消息
        /// </summary>
        /// <param name="message"></param>
        public IMessage ProcessMessage(IMessage message)
        {
            if (message.Header.MessageType == _messageTypeRoom.PingByServer)
            {
                // The reply header is a copy of the incoming header whose source and destination
                // have been reversed by the contract helper. Its type is then changed to PingAck,
                // so the acknowledgement is addressed back to the peer that sent the ping.
                IMessageHeader header = this._plusContractHelper.CloneAndOverturnSourceDest(message.Header);
                header.MessageType = _messageTypeRoom.PingAck;
                IMessage csMsg = this._plusContractHelper.CreateMessage<NullBodyContract>(header, null);//不需要creditialHelper.SetCreditial;
                _messageTransceiver.SendToServer(csMsg, true, default(ActionTypeOnChannelIsBusy));
                return null;
            }
            else if (message.Header.MessageType == _messageTypeRoom.PingByP2PChannel)
            {
                IMessageHeader header = this._plusContractHelper.CloneAndOverturnSourceDest(message.Header);
                header.MessageType = _messageTypeRoom.PingAck;
                IMessage csMsg = this._plusContractHelper.CreateMessage<NullBodyContract>(header, null);//不需要creditialHelper.SetCreditial;
                _messageTransceiver.SendToServer(csMsg, true, default(ActionTypeOnChannelIsBusy));
                return null;
            }
            else if (message.Header.MessageType == _messageTypeRoom.BeingPushedOutNotify)
            {
                // Push-out and kick-out are separate notices and call different methods on the
                // host. Both methods are called directly, so the host must have been set
                // beforehand.
                this._messageCenter.OnPushedOut();
                return null;

            }
            else if (message.Header.MessageType == _messageTypeRoom.BeingKickedOutNotify)
            {
                this._messageCenter.OnKickedOut();
                return null;
            }
            else
            {
                // Types that the room contains but that are not handled above are accepted by
                // CanProcess and dropped here without any action.
                return null;
            }
        }

        #endregion

        BasicMessageTypeRoom _messageTypeRoom = null;
        IMessageTransceiver _messageTransceiver;
        IPlusContractHelper _plusContractHelper = null;
        HeartBeatHost _messageCenter;

        #region ComeFrom Dependency Injection


        /// <summary>
        /// Supplies the host that receives push-out and kick-out notices. It must be set before
        /// either notice can arrive.
        /// </summary>
        internal void SetForcedLogoutHandler(HeartBeatHost dep)
        {
            this._messageCenter = dep;
        }
        public BasicMessageTypeRoom GetMessageTypeRoom()
        {
            return this._messageTypeRoom;
        }
        public void SetMessageTypeRoom(BasicMessageTypeRoom dep)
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
    }
}
