/*
 * Decides the SendingFileParas to use for a given accepter ID.
 */
namespace ESPlus.FileTransceiver
{
    public interface ISendingFileParasDecider
    {
        SendingFileParas GetSendingFileParas(string accepterID);
    }
}
