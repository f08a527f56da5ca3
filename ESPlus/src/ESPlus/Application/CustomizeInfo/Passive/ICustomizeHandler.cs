/*
 * Callbacks for custom messages reaching a client: the FromServer methods take what the server
 * sends, the others carry the sending user or broadcaster ID, and the two query methods return a
 * byte array.
 */
namespace ESPlus.Application.CustomizeInfo.Passive
{
    /// <summary>
    /// The client's handler of the custom messages that reach it.
    /// </summary>
    public interface ICustomizeHandler
    {
        void HandleInformationFromServer(int informationType, byte[] info);
        void HandleInformation(string sourceUserID, int informationType, byte[] info);
        void HandleBroadcastFromServer(string groupID, int informationType, byte[] info);
        void HandleBroadcast(string broadcasterID, string groupID, int informationType, byte[] info);
        byte[] HandleQueryFromServer(int informationType, byte[] info);
        byte[] HandleQuery(string sourceUserID, int informationType, byte[] info);
    }
}
