/*
 * Client-side file sender that leaves the building of file-transfer messages to BaseFileController
 * and supplies only the transport. SendMessage commits each message the base class produces
 * through the injected transceiver, and Initialize defers to the base class before marking the
 * instance initialized.
 */
using ESFramework.Core;
using ESFramework;
using ESFramework.Passive;
using ESPlus.Application.Basic;
using ESBasic;
using ESBasic.Threading;
using ESPlus.Core.Passive;
using ESPlus.Application.FileTransfering.Common;

namespace ESPlus.Application.FileTransfering.Passive 
{
    public class FileOutter : BaseFileController, IFileOutter
    {
        string _currentUserID = "";
        bool _initialized = false;        
        IMessageTransceiver _messageTransceiver = null;

        public FileOutter()
            : base()
        {
        }

        #region IOutter 成员

        public override void Initialize(string _currentUserID)
        {
            base.Initialize(_currentUserID);
            this._initialized = true;
        }

        public bool Initialized
        {
            get { return _initialized; }
        }

        public IMessageTransceiver MessageTransceiver
        {
            set { _messageTransceiver = value; }
        }

        /// <summary>
        /// MessageTransceiver must be set before the base class sends anything, or this call
        /// throws.
        /// </summary>
        protected override void SendMessage(IMessage msg)
        {
            this._messageTransceiver.CommitRequest(msg);
        }


        #endregion
    }
}
