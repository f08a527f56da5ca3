/*
 * Client-side sending of custom messages by information type: plain and certain sends, group
 * broadcast, and queries returning a byte array, most with an overload taking a target user ID.
 */
namespace ESPlus.Application.CustomizeInfo.Passive
{
    public interface ICustomizeOutter
    {
        void Send(int informationType, byte[] info);
        void Send(string targetUserID, int informationType, byte[] info);
        void SendCertainly(int informationType, byte[] info);
        void SendCertainly(string targetUserID, int informationType, byte[] info);
        void BroadcastInGroup(string groupID, int informationType, byte[] info);
        byte[] Query(int requestInfoType, byte[] requestInfo);
        byte[] Query(string targetUserID, int requestInfoType, byte[] requestInfo);
    }
}
