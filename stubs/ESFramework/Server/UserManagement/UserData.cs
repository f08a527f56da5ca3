// Stand-in for the ESFramework library: a small working replacement written from its callers.
using System.Net;

namespace ESFramework.Server.UserManagement
{
    /// <summary>
    /// An online user and the address of its connection.
    /// </summary>
    public class UserData
    {
        private string userID;
        private IPEndPoint address;

        public UserData(string _userID, IPEndPoint _address)
        {
            this.userID = _userID;
            this.address = _address;
        }

        public string UserID
        {
            get { return this.userID; }
        }

        public IPEndPoint Address
        {
            get { return this.address; }
        }
    }
}
