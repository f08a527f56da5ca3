// Stand-in for the ESFramework library: a small working replacement written from its callers.
using System.Net;
using ESBasic;
using ESBasic.ObjectManagement.Managers;

namespace ESFramework.Server.UserManagement
{
    /// <summary>
    /// Keeps the online users and applies the relogon mode.
    /// </summary>
    public class UserManager : IUserManager
    {
        private ObjectManager<string, UserData> users = new ObjectManager<string, UserData>();

        public event CbGeneric<UserData> SomeOneConnected;
        public event CbGeneric<UserData, DisconnectedType> SomeOneDisconnected;

        private RelogonMode relogonMode = RelogonMode.AutoLogoff;
        public RelogonMode RelogonMode
        {
            get { return this.relogonMode; }
            set { this.relogonMode = value; }
        }

        /// <summary>
        /// False when the user is online already and the mode is Reject. Under AutoLogoff the
        /// earlier user is reported disconnected as BeingPushedOut.
        /// </summary>
        public bool AddUser(UserData user)
        {
            UserData old;
            lock (this.users)
            {
                old = this.users.Get(user.UserID);
                if (old != null && this.relogonMode == RelogonMode.Reject)
                {
                    return false;
                }
                this.users.Add(user.UserID, user);
            }
            if (old != null && this.SomeOneDisconnected != null)
            {
                this.SomeOneDisconnected(old, DisconnectedType.BeingPushedOut);
            }
            if (this.SomeOneConnected != null)
            {
                this.SomeOneConnected(user);
            }
            return true;
        }

        /// <summary>
        /// Removes the user whose connection at that address has closed, if any.
        /// </summary>
        public void RemoveUser(IPEndPoint address)
        {
            UserData user = null;
            lock (this.users)
            {
                foreach (UserData data in this.users.GetAll())
                {
                    if (data.Address.Equals(address))
                    {
                        user = data;
                        this.users.Remove(data.UserID);
                    }
                }
            }
            if (user != null && this.SomeOneDisconnected != null)
            {
                this.SomeOneDisconnected(user, DisconnectedType.NetworkInterrupted);
            }
        }

        /// <summary>
        /// Null when the user is not online.
        /// </summary>
        public UserData GetUser(string userID)
        {
            return this.users.Get(userID);
        }
    }
}
