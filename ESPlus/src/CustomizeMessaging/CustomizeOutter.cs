/*
 * Builds custom binary messages stamped with the current user's ID and hands them to an
 * IMessageTransceiver, choosing between server relay, P2P-first and P2P-only delivery. Initialize
 * stores the creator ID, and MessageTypes, ContractHelper and Transceiver must all be set before
 * any send or query, because every method uses them without null checks. Several entry points
 * replace a null target with a fixed ID decoded from a constant string, and anything addressed to
 * that ID goes through SendToServer. Blobs are cut into indexed fragments that share one ID taken
 * from an atomic counter. Queries return the response body either synchronously or through a
 * callback.
 */
using System;
using System.Threading;
using ESFramework;
using ESFramework.Core;
using ESFramework.Passive;
using ESPlus.Application;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Application.CustomizeInfo.Passive;
using ESPlus.Core;

namespace CustomizeMessaging
{
    /// <summary>
    /// 用户自定义消息收发器。
    /// </summary>
    internal class CustomizeOutter : ICustomizeOutter
    {
        private bool configured = false;
        private String creatorID = "";

        private CustomizeMessageTypeRoom messageTypeRoom = null;

        private IPlusContractHelper plusContractHelper = null;
        private IMessageTransceiver messageTransceiver = null;
        
        /// <summary>
        /// Source of blob IDs for SendBlob. Interlocked.Increment keeps concurrent calls from
        /// sharing an ID, and the first blob gets 1.
        /// </summary>
        private int messageId = 0; 

        public bool IsInitialized
        {
            get { return this.configured; }
        }

        public void Initialize(string currentUserID)
        {
            this.creatorID = currentUserID;
            this.configured = true;
        }

        public CustomizeMessageTypeRoom MessageTypes
        {
            get { return this.messageTypeRoom; }
            set { this.messageTypeRoom = value; }
        }

        public IPlusContractHelper ContractHelper
        {
            set { this.plusContractHelper = value; }
        }

        public IMessageTransceiver Transceiver
        {
            set { this.messageTransceiver = value; }
        }

        /// <summary>
        /// Uses P2PChannelFirst as the default channel mode.
        /// </summary>
        public void Send(string targetUserID, int informationType, byte[] info, bool post, ActionTypeOnChannelIsBusy action)
        {
            this.Send(targetUserID, informationType, info, post, action, ChannelMode.P2PChannelFirst);
        }

        /// <summary>
        /// A null target becomes the fixed decoded ID, so the routing test below sends such
        /// messages to the server whatever channelMode says.
        /// </summary>
        public void Send(string targetUserID, int informationType, byte[] info, bool post, ActionTypeOnChannelIsBusy action, ChannelMode channelMode)
        {
            if (targetUserID == null)
            {
                targetUserID = StringDecoder.DecodeBase64Utf16("XwAwAA==");
            }

            // The post flag picks the message type, InformationByPost or InformationBySend, and is
            // also passed to the transceiver.
            int messageType = post ? this.messageTypeRoom.InformationByPost : this.messageTypeRoom.InformationBySend;
            IMessage message = this.plusContractHelper.CreateMessage<BinaryInformationContract>(this.creatorID, messageType, new BinaryInformationContract(informationType, info), targetUserID);
            // Routing order: the fixed ID or TransferByServer goes to the server, P2PChannelFirst
            // uses the transceiver's general Send, and any other mode goes P2P only.
            if (targetUserID == StringDecoder.DecodeBase64Utf16("XwAwAA==") || channelMode == ChannelMode.TransferByServer)
            {
                this.messageTransceiver.SendToServer(message, post, action);
            }
            else if (channelMode == ChannelMode.P2PChannelFirst)
            {
                this.messageTransceiver.Send(message, post, action);
            }
            else
            {
                // The P2P-only branch passes Discard as the action for a missing P2P channel.
                this.messageTransceiver.SendByP2PChannel(message, ActionTypeOnNoP2PChannel.Discard, post, targetUserID, action);
            }
        }

        /// <summary>
        /// Unlike Send, a null target is not replaced here, and the caller chooses what happens
        /// when no P2P channel exists.
        /// </summary>
        public void SendByP2PChannel(string targetUserID, int informationType, byte[] info, ActionTypeOnNoP2PChannel actionTypeOnNoP2PChannel, bool post, ActionTypeOnChannelIsBusy action)
        {
            int messageType = post ? this.messageTypeRoom.InformationByPost : this.messageTypeRoom.InformationBySend;
            IMessage message = this.plusContractHelper.CreateMessage<BinaryInformationContract>(this.creatorID, messageType, new BinaryInformationContract(informationType, info), targetUserID);
            this.messageTransceiver.SendByP2PChannel(message, actionTypeOnNoP2PChannel, post, targetUserID, action);
        }

        /// <summary>
        /// Always uses the InformationBySend type, commits to the server with a null second
        /// argument, and does not replace a null target.
        /// </summary>
        public void TransferByServer(string targetUserID, int informationType, byte[] info)
        {
            IMessage message = this.plusContractHelper.CreateMessage<BinaryInformationContract>(this.creatorID, this.messageTypeRoom.InformationBySend, new BinaryInformationContract(informationType, info), targetUserID);
            this.messageTransceiver.CommitToServer(message, null);
        }

        /// <summary>
        /// Sends with the InformationNeedAck type and gives Commit the Ack type as the expected
        /// reply type.
        /// </summary>
        public void SendCertainly(string targetUserID, int informationType, byte[] info)
        {
            if (targetUserID == null)
            {
                targetUserID = StringDecoder.DecodeBase64Utf16("XwAwAA==");
            }

            IMessage message = this.plusContractHelper.CreateMessage<BinaryInformationContract>(this.creatorID, this.messageTypeRoom.InformationNeedAck, new BinaryInformationContract(informationType, info), targetUserID);
            this.messageTransceiver.Commit(message, this.messageTypeRoom.Ack);
        }

        public void SendBlob(string targetUserID, int informationType, byte[] blobContent, int fragmentSize)
        {
            this.SendBlob(targetUserID, informationType, blobContent, fragmentSize, ChannelMode.P2PChannelFirst);
        }

        /// <summary>
        /// Checks run in this order: the Just4OAUS flag throws NotSupportedException, null or empty
        /// content returns without sending anything, and a fragmentSize of zero throws before the
        /// division below.
        /// </summary>
        public void SendBlob(string targetUserID, int informationType, byte[] blobContent, int fragmentSize, ChannelMode channelMode)
        {
            if (AuthorizationVerifier.Just4OAUS)
            {
                throw new NotSupportedException(StringDecoder.DecodeBase64Utf16("QwB1AHIAcgBlAG4AdAAgAHYAZQByAHMAaQBvAG4AIABpAHMAIABvAG4AbAB5ACAAZgBvAHIAIABPAEEAVQBTACAAIQA="));
            }

            if (blobContent == null || blobContent.Length == 0)
            {
                return;
            }

            if (fragmentSize == 0)
            {
                throw new ArgumentException(StringDecoder.DecodeBase64Utf16("VgBhAGwAdQBlACAAbwBmACAAZgByAGEAZwBtAGUAbgB0AFMAaQB6AGUAIABtAHUAcwB0ACAAYgBlACAAZwByAGUAYQB0AGUAcgAgAHQAaABhAG4AIAAwAC4A"));
            }

            if (targetUserID == null)
            {
                targetUserID = StringDecoder.DecodeBase64Utf16("XwAwAA==");
            }

            int blobID = Interlocked.Increment(ref this.messageId);
            // Rounds up to whole fragments. For example, 10 bytes with fragmentSize 4 gives 10/4 =
            // 2 plus 1 for the remainder of 2, so 3 fragments.
            int fragmentCount = blobContent.Length / fragmentSize;
            if (blobContent.Length % fragmentSize > 0)
            {
                fragmentCount++;
            }

            for (int i = 0; i < fragmentCount; i++)
            {
                // The connection is checked before each fragment, so a drop partway through throws
                // after the earlier fragments have already gone out. P2P-only mode skips this
                // check.
                if (!this.messageTransceiver.Connected.Value && channelMode != ChannelMode.ByP2PChannel)
                {
                    throw new Exception(StringDecoder.DecodeBase64Utf16("VABoAGUAIABjAG8AbgBuAGUAYwB0AGkAbwBuACAAdABvACAAcwBlAHIAdgBlAHIAIABpAHMAIABpAG4AdABlAHIAcgB1AHAAdABlAGQAIAAhAA=="));
                }

                byte[] fragment = null;
                if (i < fragmentCount - 1)
                {
                    fragment = new byte[fragmentSize];
                }
                else
                {
                    // The last fragment takes what is left. For 10 bytes of size 4, i = 2 gives 10
                    // - 8 = 2 bytes. For 8 bytes it is 8 - 4 = 4, a full fragment.
                    fragment = new byte[blobContent.Length - i * fragmentSize];
                }
                Buffer.BlockCopy(blobContent, i * fragmentSize, fragment, 0, fragment.Length);

                // Each fragment carries the shared blob ID, its index and a last-fragment flag so
                // the receiver can reassemble the blob in order.
                BlobFragmentContract contract = new BlobFragmentContract(blobID, informationType, i, fragment, i == fragmentCount - 1);
                IMessage message = this.plusContractHelper.CreateMessage<BlobFragmentContract>(this.creatorID, this.messageTypeRoom.BlobInformation, contract, targetUserID);
                // Uses the same routing rules as Send, but every fragment is sent with post false
                // and Continue when the channel is busy.
                if (targetUserID == StringDecoder.DecodeBase64Utf16("XwAwAA==") || channelMode == ChannelMode.TransferByServer)
                {
                    this.messageTransceiver.SendToServer(message, false, ActionTypeOnChannelIsBusy.Continue);
                }
                else if (channelMode == ChannelMode.P2PChannelFirst)
                {
                    this.messageTransceiver.Send(message, false, ActionTypeOnChannelIsBusy.Continue);
                }
                else
                {
                    this.messageTransceiver.SendByP2PChannel(message, ActionTypeOnNoP2PChannel.Discard, false, targetUserID, ActionTypeOnChannelIsBusy.Continue);
                }
            }
        }

        /// <summary>
        /// Blocks on Commit until a message of the Response type arrives. A body that ParseBody
        /// returns as null becomes a HandingException whose text includes the target and the
        /// information type.
        /// </summary>
        public byte[] Query(string targetUserID, int informationType, byte[] info)
        {
            if (targetUserID == null)
            {
                targetUserID = StringDecoder.DecodeBase64Utf16("XwAwAA==");
            }

            IMessage request = this.plusContractHelper.CreateMessage<BinaryInformationContract>(this.creatorID, this.messageTypeRoom.Request, new BinaryInformationContract(informationType, info), targetUserID);
            IMessage response = this.messageTransceiver.Commit(request, this.messageTypeRoom.Response);
            BinaryInformationContract contract = this.plusContractHelper.ParseBody<BinaryInformationContract>(response);
            if (contract == null)
            {
                string msg = string.Format(StringDecoder.DecodeBase64Utf16("VABoAGUAcgBlACAAaQBzACAAYQBuACAAZQB4AGMAZQBwAHQAaQBvAG4AIABvAGMAYwB1AHIAZQBkACAAdwBoAGUAbgAgAHsAMAB9ACAAaABhAG4AZABpAG4AZwAgAHQAaABlACAAcQB1AGUAcgB5ACAAbwBmACAAewAxAH0ALgA="), targetUserID, informationType);
                throw new HandingException(msg);
            }
            return contract.Content;
        }

        /// <summary>
        /// Packs the caller's handler and tag into a CallbackState so OnQueryResponse can unpack
        /// them when the response arrives.
        /// </summary>
        public void Query(string targetUserID, int informationType, byte[] info, CallbackHandler handler, object tag)
        {
            if (targetUserID == null)
            {
                targetUserID = StringDecoder.DecodeBase64Utf16("XwAwAA==");
            }

            IMessage request = this.plusContractHelper.CreateMessage<BinaryInformationContract>(this.creatorID, this.messageTypeRoom.Request, new BinaryInformationContract(informationType, info), targetUserID);
            this.messageTransceiver.Commit(request, this.messageTypeRoom.Response, new ResponseHandler(this.OnQueryResponse), new CallbackState(handler, tag));
        }

        /// <summary>
        /// A transport exception passes through unchanged, and an unparsable body becomes a
        /// HandingException. Content stays null on either error, and the result is dropped when no
        /// handler was given.
        /// </summary>
        private void OnQueryResponse(Exception exception, IMessage response, object tag)
        {
            CallbackState state = (CallbackState)tag;
            byte[] content = null;
            if (exception == null)
            {
                BinaryInformationContract contract = this.plusContractHelper.ParseBody<BinaryInformationContract>(response);
                if (contract == null)
                {
                    exception = new HandingException(StringDecoder.DecodeBase64Utf16("VABoAGUAcgBlACAAaQBzACAAYQBuACAAZQB4AGMAZQBwAHQAaQBvAG4AIABvAGMAYwB1AHIAZQBkACAAdwBoAGUAbgAgAHMAZQByAHYAZQByACAAaABhAG4AZABpAG4AZwAgAHQAaABlACAAcQB1AGUAcgB5AC4A"));
                }
                else
                {
                    content = contract.Content;
                }
            }

            if (state.Handler != null)
            {
                state.Handler(exception, content, state.Tag);
            }
        }

        /// <summary>
        /// A null target makes the call fall through to the fixed ID, so this overload always sends
        /// through the server.
        /// </summary>
        public void Send(int informationType, byte[] info)
        {
            this.Send(null, informationType, info);
        }

        public void Send(string targetUserID, int informationType, byte[] info)
        {
            this.Send(targetUserID, informationType, info, false, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// A null target routes the query to the fixed decoded ID.
        /// </summary>
        public byte[] Query(int informationType, byte[] info)
        {
            return this.Query(null, informationType, info);
        }
    }
}
