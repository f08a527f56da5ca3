// Stand-in for the ESFramework library: a small working replacement written from its callers.
namespace ESFramework
{
    public static class NetServer
    {
        /// <summary>
        /// The user ID under which the server sends and to which messages for the server go.
        /// </summary>
        public const string ServerUserID = "_Server";

        public static bool IsServerUser(string userID)
        {
            return userID == ServerUserID;
        }
    }
}
