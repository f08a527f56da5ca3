/*
 * Wraps each file package in a message from the user ID fixed at construction to the given user
 * and hands it to the transceiver. The message type is also fixed at construction and reused for
 * every package, so callers only pass a destination and a package.
 */
using App.Transport;
using ESPlus.FileTransceiver;
using ESFramework;
using ESFramework.Core;
using ESPlus.Core;
using ESFramework.Passive;
namespace FileSending2
{
    /// <summary>
    /// 负责发送FilePackage
    /// </summary>
    internal class FilePackageSender:IPackageSender
    {
        string currentUserID;
        int filePackageMessageType;
        IPlusContractHelper contractHelper;
        IMessageTransceiver messageTransceiver = null;    
        public FilePackageSender(string curUserID, int _filePackageMessageType, IMessageTransceiver _messageTransceiver, IPlusContractHelper helper)
        {
            this.currentUserID = curUserID;
            this.filePackageMessageType = _filePackageMessageType;
            this.messageTransceiver = _messageTransceiver;
            this.contractHelper  = helper;
            
        }
        public void DeliverPackage(string userID, FilePackage package)
        {
            IMessage fileMessage = contractHelper.CreateMessage<FilePackage>(this.currentUserID, this.filePackageMessageType, package, userID);
            // The second argument is false and the busy-channel action is the enum's default
            // value. No reply is read back here, unlike the Commit call used for friend queries.
            messageTransceiver.Send(fileMessage, false, default(ActionTypeOnChannelIsBusy));
        }
    }
}
