/*
 * Builds outgoing customize-information messages on the client side and commits them through the
 * message transceiver. Each send method wraps the caller's type and bytes in a
 * BinaryInformationContract, stamps it with the current user ID and a message type from the
 * CustomizeMessageTypeRoom, and picks a commit method for the route or reply it needs. Initialize
 * sets the sender ID, and the type room, contract helper and transceiver are injected through
 * properties, so all four must be supplied before any send or query. CustomizePassiveProcesser
 * handles these same message types when they arrive.
 */
using ESFramework;
using ESFramework.Core;
using ESFramework.Passive;
using ESPlus.Core;
using ESPlus.Core.Passive;

namespace ESPlus.Application.CustomizeInfo.Passive
{
    public class CustomizeOutter : ICustomizeOutter, IOutter
    {
        /// <summary>
        /// Reported through Initialized; the send methods do not consult it.
        /// </summary>
        private bool _initialized = false;
        /// <summary>
        /// Sender ID written into every message built here; Initialize replaces it.
        /// </summary>
        private string _currentUserID = "";
        /// <summary>
        /// Supplies the message type numbers used here: Information, InformationNeedAck, Broadcast
        /// and Request for outgoing messages, plus the Ack and Response types expected back.
        /// </summary>
        private CustomizeMessageTypeRoom _informationTypeRoom = null;
        private IPlusContractHelper _contractHelper = null;
        private IMessageTransceiver _messageTransceiver = null;

        public CustomizeOutter()
        {
        }

        #region ICustomizeOutter 成员

        public bool Initialized
        {
            get { return _initialized; }
        }

        /// <summary>
        /// The parameter has the same name as the field, hence the explicit this. on the
        /// assignment.
        /// </summary>
        public void Initialize(string _currentUserID)
        {
            this._currentUserID = _currentUserID;
            this._initialized = true;
        }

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

        #endregion

        #region IOutter 成员

        /// <summary>
        /// These properties can only be written; while the helper or transceiver is unset, every
        /// send method throws NullReferenceException when it dereferences it.
        /// </summary>
        public IPlusContractHelper PlusContractHelper
        {
            set { _contractHelper = value; }
        }

        public IMessageTransceiver MessageTransceiver
        {
            set { _messageTransceiver = value; }
        }

        #endregion

        #region ISend 成员

        /// <summary>
        /// No destination is passed to CreateMessage, unlike the overload below, which adds
        /// targetUserID as the last argument.
        /// </summary>
        public void Send(int informationType, byte[] info)
        {
            IMessage msg = this._contractHelper.CreateMessage<BinaryInformationContract>(_currentUserID, this._informationTypeRoom.Information,
                    new BinaryInformationContract(informationType, info));

            this._messageTransceiver.CommitRequest(msg);
        }

        public void Send(string targetUserID, int informationType, byte[] info)
        {
            IMessage msg = this._contractHelper.CreateMessage<BinaryInformationContract>(_currentUserID, this._informationTypeRoom.Information,
                    new BinaryInformationContract(informationType, info), targetUserID);

            this._messageTransceiver.CommitRequest(msg);
        }

        /// <summary>
        /// Builds the same message as the targeted Send but commits it through CommitByP2PChannel,
        /// which receives actionType unchanged.
        /// </summary>
        public void SendByP2PChannel(string targetUserID, int informationType, byte[] info, ESFramework.Passive.ActionTypeOnNoP2PChannel actionType)
        {
            IMessage msg = this._contractHelper.CreateMessage<BinaryInformationContract>(_currentUserID, _informationTypeRoom.Information,
                new BinaryInformationContract(informationType, info), targetUserID);

            this._messageTransceiver.CommitByP2PChannel(msg, actionType);
        }

        /// <summary>
        /// Committed with CommitRequestToServer instead of CommitRequest, with null as the second
        /// argument.
        /// </summary>
        public void TransferByServer(string targetUserID, int informationType, byte[] info)
        {
            IMessage msg = this._contractHelper.CreateMessage<BinaryInformationContract>(_currentUserID, this._informationTypeRoom.Information,
                    new BinaryInformationContract(informationType, info), targetUserID);

            this._messageTransceiver.CommitRequestToServer(msg, null);
        }


        /// <summary>
        /// Uses the InformationNeedAck type and names Ack as the reply type;
        /// CustomizePassiveProcesser answers such a message with an Ack-typed message that has no
        /// body, before it handles the content.
        /// </summary>
        public void SendCertainly(int informationType, byte[] info)
        {
            IMessage msg = this._contractHelper.CreateMessage<BinaryInformationContract>(_currentUserID, this._informationTypeRoom.InformationNeedAck,
                    new BinaryInformationContract(informationType, info));

            this._messageTransceiver.CommitRequest(msg, this._informationTypeRoom.Ack);
        }

        public void SendCertainly(string targetUserID, int informationType, byte[] info)
        {
            IMessage msg = this._contractHelper.CreateMessage<BinaryInformationContract>(_currentUserID, this._informationTypeRoom.InformationNeedAck,
                    new BinaryInformationContract(informationType, info), targetUserID);

            this._messageTransceiver.CommitRequest(msg, this._informationTypeRoom.Ack);
        }

        #endregion

        #region IBroadcast 成员

        /// <summary>
        /// The group ID travels in the destination slot; the receiving processor reads it back as
        /// Header.DestUserID and passes it to the broadcast handler as the group.
        /// </summary>
        public void BroadcastInGroup(string groupID, int informationType, byte[] info)
        {
            IMessage msg = this._contractHelper.CreateMessage<BinaryInformationContract>(_currentUserID, this._informationTypeRoom.Broadcast,
                    new BinaryInformationContract(informationType, info), groupID);

            this._messageTransceiver.CommitRequest(msg);
        }


        #endregion

        #region IQuery 成员

        /// <summary>
        /// Sends a Request-typed message with Response as the reply type and returns the Content of
        /// the BinaryInformationContract parsed from the message that CommitRequest returns; any
        /// InformationType in the reply is not returned.
        /// </summary>
        public byte[] Query(int requestInfoType, byte[] requestInfo)
        {
            IMessage msg = this._contractHelper.CreateMessage<BinaryInformationContract>(_currentUserID, this._informationTypeRoom.Request,
                new BinaryInformationContract(requestInfoType, requestInfo));

            IMessage msgBack = this._messageTransceiver.CommitRequest(msg, this._informationTypeRoom.Response);

            BinaryInformationContract responseInfo = this._contractHelper.ParseBody<BinaryInformationContract>(msgBack);

            return responseInfo.Content;
        }


        /// <summary>
        /// Targeted form of Query: on the receiving side the HandleQuery result becomes the reply
        /// content returned here.
        /// </summary>
        public byte[] Query(string targetUserID, int requestInfoType, byte[] requestInfo)
        {
            IMessage msg = this._contractHelper.CreateMessage<BinaryInformationContract>(_currentUserID, this._informationTypeRoom.Request,
                new BinaryInformationContract(requestInfoType, requestInfo), targetUserID);

            IMessage msgBack = this._messageTransceiver.CommitRequest(msg, this._informationTypeRoom.Response);

            
            BinaryInformationContract responseInfo = this._contractHelper.ParseBody<BinaryInformationContract>(msgBack);

            return responseInfo.Content;
        }

        #endregion

    }
}
