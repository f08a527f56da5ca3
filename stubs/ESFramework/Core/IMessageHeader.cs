// Stand-in for the ESFramework library: a small working replacement written from its callers.
namespace ESFramework.Core
{
    public interface IMessageHeader
    {
        string UserID { get; set; }
        string DestUserID { get; set; }
        int MessageType { get; set; }
        int MessageID { get; set; }
    }
}
