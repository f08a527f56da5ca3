/*
 * Internal receiving side of a file or folder transfer. Packages arrive through ReceivePackage,
 * and the receiver raises progress, disruption and completion events. A disruption can also be
 * reported to it with a reason, a flag for whether it came from the remote side, and an error
 * message.
 */
using ESBasic;
using ESPlus.Application.P2PSession;
using ESPlus.FileTransceiver;
using ESPlus.Rapid;

namespace ESPlus.FileTransceiver.Receiving
{
    internal interface IFolderReceiver
    {
        event CbFileSendedProgress FileTransProgress;
        event CbFileTransDisruptted FileTransDisruptted;
        event CbGeneric<string> FileTransCompleted;
        void ReceivePackage(FilePackage package);
        void ReportDisruptionDetailed(FileTransDisrupttedType reason, bool fromRemote, string errorMessage);
        /// <summary>
        /// Read-only view of the current transfer: folder or file, project name, total size, save
        /// path, current temp file path and received count.
        /// </summary>
        bool IsFolder { get; }
        string ProjectName { get; }
        ulong TotalSize { get; }
        string SavePath { get; }
        string CurrentTempFilePath { get; }
        ulong ReceivedCount { get; }
    }
}
