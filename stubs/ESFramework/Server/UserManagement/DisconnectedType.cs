// Stand-in for the ESFramework library: a small working replacement written from its callers.
namespace ESFramework.Server.UserManagement
{
    public enum DisconnectedType
    {
        NetworkInterrupted = 0,

        /// <summary>
        /// Another logon under the same user ID logged this connection off.
        /// </summary>
        BeingPushedOut
    }
}
