/*
 * Internal sending side of a file or folder transfer. SendFile performs the send, and the sender
 * raises progress, disruption and completion events. ReportDisruption records a reason with an
 * error message.
 */
using System.Net.Sockets;
using ESPlus.Rapid;
using ESPlus.FileTransceiver;
using ESPlus.Application.P2PSession;

namespace ESPlus.FileTransceiver.Sending
{
    internal interface FileSenderBase
    {
        event CbFileSendedProgress FileTransProgress;
	    event CbFileTransDisruptted FileTransDisruptted;
	    event CbFileTransCompleted FileTransCompleted;
	    void SendFile();
	    void ReportDisruption(FileTransDisrupttedType reason, string errorMessage);
	    bool IsFolder { get; }
	    string ProjectName { get; }
	    /// <summary>
	    /// Unlike the other descriptive properties, the project ID and the three tuning values
	    /// below it are settable.
	    /// </summary>
	    string ProjectID { get; set; }
	    ulong TotalSize { get; }
	    int PackageSize { get; set; }
	    int SendingSpan { get; set; }
	    int FileReadBufferSize { get; set; }
    }
}
