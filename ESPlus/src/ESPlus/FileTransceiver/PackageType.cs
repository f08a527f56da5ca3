/*
 * Package kinds in a transfer: file data, next file of a folder, new child folder, and finished.
 */
namespace ESPlus.FileTransceiver
{
    public enum PackageType
    {
        FileTransferingPackage,
        FoldTransferingNextFile,
        NewChildFolder,
        Finished
    }
}
