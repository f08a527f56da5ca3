/*
 * Manages resumable-transfer items with a settable time-to-live: they are added, matched to an
 * incoming project, and removed with optional temp-file deletion.
 */
namespace ESPlus.FileTransceiver
{
    public interface IResumedProjectManager
    {
        int TTL4ResumedFileItem { get; set; }

        void Add(ResumedProjectItem resumedFileItem);

        ResumedProjectItem Mapping4Receive(TransferingProject project);

        void Remove(ResumedProjectItem resumedFileItem, bool deleteTempFile);
    }
}
