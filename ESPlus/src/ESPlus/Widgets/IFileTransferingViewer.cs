/*
 * Viewer events for transfers, each keyed by a string and a bool flag, with a reason on disruption
 * and a signal when all tasks finish.
 */
using ESBasic;
using ESPlus.FileTransceiver;

namespace ESPlus.Widgets
{
    public interface IFileTransferingViewer
    {
        event CbGeneric<string, bool> FileResumedTransStarted;

	    event CbGeneric<string, bool> FileTransCompleted;

	    event CbGeneric<string, bool, FileTransDisrupttedType> FileTransDisruptted;

	    event CbGeneric<string, bool> FileTransStarted;

        event CbSimple AllTaskFinished;

        
	    /// <summary>
	    /// Reports whether a file transfer is in progress.
	    /// </summary>
	    bool IsFileTransfering { get; }
    }
}
