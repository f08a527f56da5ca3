// Stand-in for the ESFramework library: a small working replacement written from its callers.
namespace ESFramework.Server.UserManagement
{
    /// <summary>
    /// What a logon under a user ID that is online already does.
    /// </summary>
    public enum RelogonMode
    {
        /// <summary>
        /// The earlier connection is logged off.
        /// </summary>
        AutoLogoff = 0,

        /// <summary>
        /// The new logon is refused.
        /// </summary>
        Reject
    }
}
