namespace ESPlus.Application.CustomizeInfo.Server
{
    public interface ICustomizeController
    {
        /// <summary>
        /// Sends custom information to the user from the server's own ID.
        /// </summary>
        void Send(string userID, int informationType, byte[] info, bool post);
    }
}
