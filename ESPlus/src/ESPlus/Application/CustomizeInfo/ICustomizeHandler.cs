namespace ESPlus.Application.CustomizeInfo
{
    /// <summary>
    /// The server's handler of custom messages addressed to the server.
    /// </summary>
    public interface ICustomizeHandler
    {
        void HandleInformation(string sourceUserID, int informationType, byte[] info);

        /// <summary>
        /// The result goes back to the querying user.
        /// </summary>
        byte[] HandleQuery(string sourceUserID, int informationType, byte[] info);
    }
}
