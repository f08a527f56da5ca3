/*
 * Server side of custom messaging. Outgoing information is wrapped in a BinaryInformationContract,
 * stamped with the server's user ID and handed to the regular sender. Incoming messages reach
 * ProcessMessage once CanProcess accepts their type; the body is parsed, the handler is called
 * with the sender's user ID from the header, and any reply is returned for the caller to send
 * rather than sent here.
 */
using System.Collections.Generic;
using ESFramework;
using ESFramework.Core;
using ESFramework.Server;
using ESPlus.Core;

namespace ESPlus.Application.CustomizeInfo.Server
{
    /// <summary>
    /// Sends custom information from the server, and processes custom messages addressed to the
    /// server: Information and InformationNeedAck go to the handler, the latter answered with
    /// Ack; Request is answered with a Response under the request's message ID.
    /// </summary>
    public class CustomizeController : ICustomizeController, IMessageProcesser
    {
        private ICustomizeHandler handler;
        private IRegularSender sender;
        private IPlusContractHelper contractHelper;
        private CustomizeMessageTypeRoom informationTypeRoom;

        public CustomizeController(ICustomizeHandler _handler, IRegularSender _sender, IPlusContractHelper helper, CustomizeMessageTypeRoom room)
        {
            this.handler = _handler;
            this.sender = _sender;
            this.contractHelper = helper;
            this.informationTypeRoom = room;
        }

        /// <summary>
        /// Both branches send the same message; post picks PostMessage with a one-user list instead
        /// of SendMessage.
        /// </summary>
        public void Send(string userID, int informationType, byte[] info, bool post)
        {
            IMessage msg = this.contractHelper.CreateMessage<BinaryInformationContract>(NetServer.ServerUserID, this.informationTypeRoom.Information,
                new BinaryInformationContract(informationType, info), userID);
            if (post)
            {
                this.sender.PostMessage(msg, new List<string> { userID });
            }
            else
            {
                this.sender.SendMessage(msg, userID);
            }
        }

        public bool CanProcess(int messageType)
        {
            return this.informationTypeRoom.Contains(messageType);
        }

        public IMessage ProcessMessage(IMessage message)
        {
            int messageType = message.Header.MessageType;
            if (messageType == this.informationTypeRoom.Information || messageType == this.informationTypeRoom.InformationNeedAck)
            {
                BinaryInformationContract info = this.contractHelper.ParseBody<BinaryInformationContract>(message);
                this.handler.HandleInformation(message.Header.UserID, info.InformationType, info.Content);
                if (messageType == this.informationTypeRoom.Information)
                {
                    return null;
                }
                // The Ack has an empty body, which the property serializer writes as a lone -1
                // length, and its header keeps the request's message ID; only source, destination
                // and type differ from the request.
                return this.contractHelper.CreateMessage<NullBodyContract>(this.CreateReplyHeader(message, this.informationTypeRoom.Ack), null);
            }
            if (messageType == this.informationTypeRoom.Request)
            {
                BinaryInformationContract info = this.contractHelper.ParseBody<BinaryInformationContract>(message);
                // A null result from the handler is still wrapped and returned; a null byte array
                // serializes as length -1.
                byte[] result = this.handler.HandleQuery(message.Header.UserID, info.InformationType, info.Content);
                // The Response body has InformationType 0, since only the content is passed.
                return this.contractHelper.CreateMessage<BinaryInformationContract>(this.CreateReplyHeader(message, this.informationTypeRoom.Response), new BinaryInformationContract(result));
            }
            // Ack, Broadcast and Response types fall through here and get no reply.
            return null;
        }

        private IMessageHeader CreateReplyHeader(IMessage message, int messageType)
        {
            IMessageHeader header = this.contractHelper.CloneAndOverturnSourceDest(message.Header);
            header.MessageType = messageType;
            return header;
        }
    }
}
