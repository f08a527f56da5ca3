// Stand-in for the ESFramework library: a small working replacement written from its callers.
using System.Collections.Generic;
using ESFramework.Core;
using ESFramework.Engine.Tcp.Server;
using ESFramework.Server.UserManagement;

namespace ESFramework.Server
{
    /// <summary>
    /// Sends to online users by their IDs; a user who is not online is passed over.
    /// </summary>
    public class RegularSender : IRegularSender
    {
        private UserManager userManager;
        private TcpServerEngine serverEngine;

        public RegularSender(UserManager _userManager, TcpServerEngine _serverEngine)
        {
            this.userManager = _userManager;
            this.serverEngine = _serverEngine;
        }

        public void SendMessage(IMessage msg, string userID)
        {
            UserData user = this.userManager.GetUser(userID);
            if (user != null)
            {
                this.serverEngine.SendMessage(user.Address, msg);
            }
        }

        public void PostMessage(IMessage msg, IList<string> userIDList)
        {
            foreach (string userID in userIDList)
            {
                this.SendMessage(msg, userID);
            }
        }
    }
}
