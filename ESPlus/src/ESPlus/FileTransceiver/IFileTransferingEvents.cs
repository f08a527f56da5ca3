/*
 * Events raised over a TransferingProject's life: a normal or resumed start, progress, completion,
 * and disruption paired with a FileTransDisrupttedType reason.
 */
using ESBasic;

namespace ESPlus.FileTransceiver
{
    public interface IFileTransferingEvents
    {
        event CbGeneric<TransferingProject> FileTransStarted;

        event CbGeneric<TransferingProject> FileResumedTransStarted;

        event CbFileSendedProgress FileTransProgress;

        event CbGeneric<TransferingProject, FileTransDisrupttedType> FileTransDisruptted;

        event CbGeneric<TransferingProject> FileTransCompleted; 
    }
}
