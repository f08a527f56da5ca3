// Stand-in for the ESFramework library: a small working replacement written from its callers.
using ESBasic;

namespace ESFramework.Server.UserManagement
{
    public interface IUserManager
    {
        RelogonMode RelogonMode { get; set; }

        event CbGeneric<UserData> SomeOneConnected;
        event CbGeneric<UserData, DisconnectedType> SomeOneDisconnected;
    }
}
