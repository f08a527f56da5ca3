/*
 * Dispatches incoming customize-information messages by message type to an injected
 * ICustomizeHandler. The server-side or user-side handler method is chosen by
 * NetServer.IsServerUser on the sender ID. Plain information and broadcasts are handled without a
 * reply. Acknowledged information first commits an Ack through the transceiver, and requests
 * produce a Response message that is returned to the caller of ProcessMessage. The type room,
 * contract helper, handler and transceiver are all set through properties and must be present
 * before CanProcess or ProcessMessage runs.
 */
using System;
using ESFramework.Passive;
using ESPlus.Core;
using ESFramework.Core;
using ESFramework;

namespace ESPlus.Application.CustomizeInfo.Passive
{
    public class CustomizePassiveProcesser : IMessageProcesser
    {
        private ICustomizeHandler _handler;
      
        IPlusContractHelper _contractHelper = null;
        public IPlusContractHelper PlusContractHelper
        {
            set { _contractHelper = value; }
        }

        CustomizeMessageTypeRoom _informationTypeRoom = null;
        public CustomizeMessageTypeRoom CustomizeMessageTypeRoom
        {
            get
            {
                return _informationTypeRoom;
            }
            set
            {
                _informationTypeRoom = value;
            }
        }

        public ICustomizeHandler CustomizeHandler
        {
            set
            {
                _handler = value;
            }
        }

        IMessageTransceiver _messageTransceiver = null;
        public IMessageTransceiver MessageTransceiver
        {
            set { _messageTransceiver = value; }
        }

        #region IMessageProcesser 成员

        /// <summary>
        /// Claims every type the room contains, which can include types that ProcessMessage does
        /// not act on and answers with null.
        /// </summary>
        public bool CanProcess(int messageType)
        {
            return _informationTypeRoom.Contains(messageType);
        }

        public IMessage ProcessMessage(IMessage message)
        {
            
            // Plain information: the null return below means nothing is sent back.
            if (message.Header.MessageType == _informationTypeRoom.Information)
            {

                BinaryInformationContract info = this._contractHelper.ParseBody<BinaryInformationContract>(message);

                if (NetServer.IsServerUser(message.Header.UserID))
                {
                    _handler.HandleInformationFromServer(info.InformationType, info.Content);
                }
                else
                {
                    _handler.HandleInformation(message.Header.UserID, info.InformationType, info.Content);
                }
                return null;

            }
            else if (message.Header.MessageType == _informationTypeRoom.InformationNeedAck)
            {
                // The header from CloneAndOverturnSourceDest, retyped as Ack, addresses the reply
                // to the original sender; it is committed before the handler runs, so the ack goes
                // out even if the handler later throws.
                IMessageHeader header = this._contractHelper.CloneAndOverturnSourceDest(message.Header);
                header.MessageType = this._informationTypeRoom.Ack;
                IMessage msgBack = this._contractHelper.CreateMessage<NullBodyContract>(header, null);
                this._messageTransceiver.CommitRequest(msgBack);

                //处理信息
                BinaryInformationContract info = this._contractHelper.ParseBody<BinaryInformationContract>(message);
                if (NetServer.IsServerUser(message.Header.UserID))
                {
                    _handler.HandleInformationFromServer(info.InformationType, info.Content);
                }
                else
                {
                    this._handler.HandleInformation(message.Header.UserID, info.InformationType, info.Content);
                }
                return null;

            }
            else if (message.Header.MessageType == _informationTypeRoom.Broadcast)
            {
                BinaryInformationContract info = this._contractHelper.ParseBody<BinaryInformationContract>(message);
                if (NetServer.IsServerUser(message.Header.UserID))
                {
                    // For broadcasts DestUserID holds the group ID that BroadcastInGroup placed in
                    // the destination slot.
                    _handler.HandleBroadcastFromServer(message.Header.DestUserID, info.InformationType, info.Content);
                }
                else
                {
                    _handler.HandleBroadcast(message.Header.UserID, message.Header.DestUserID, info.InformationType, info.Content);
                }
                return null;
            }
            else if (message.Header.MessageType == _informationTypeRoom.Request)
            {
                // The reply header is prepared before the handler runs and carries the Response
                // type that Query on the sending side names as its reply type.
                IMessageHeader header = this._contractHelper.CloneAndOverturnSourceDest(message.Header);
                header.MessageType = this._informationTypeRoom.Response;

                BinaryInformationContract info = this._contractHelper.ParseBody<BinaryInformationContract>(message);
                byte[] responseContent = null;
                if (NetServer.IsServerUser(message.Header.UserID))
                {
                    responseContent = _handler.HandleQueryFromServer(info.InformationType, info.Content);
                }
                else
                {
                    responseContent = this._handler.HandleQuery(message.Header.UserID, info.InformationType, info.Content);
                }
                // Only the content is given to the reply contract, and Query on the sending side
                // reads only Content.
                BinaryInformationContract responseInfo = new BinaryInformationContract(responseContent);
                // Returned to the caller instead of being committed here, unlike the ack above.
                return this._contractHelper.CreateMessage<BinaryInformationContract>(header, responseInfo);


            }
            else
            {
                // Any other type, such as Ack or Response, gets no handling and no reply.
                return null;
            }
        }

        #endregion
    }
}
