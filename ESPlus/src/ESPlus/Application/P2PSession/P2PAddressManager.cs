/*
 * Internal store of P2P address information keyed by user ID. Entries are updated either from a
 * P2PAddress or from a public and local AgileIPE pair, and can be read, removed or cleared per
 * user; the local IPEndPoint is also reported.
 */
using System.Net;
using System.Net.Sockets;
using ESFramework.Server.UserManagement;
using ESFramework;
using ESBasic;

namespace ESPlus.Application.P2PSession
{
    internal interface P2PAddressManager
    {
        UserAddressInfo GetUserAddressInfo(string userID);
	    void RemoveUserAddress(string userID);
	    void ClearUserAddress(string userID);
	    IPEndPoint GetLocalEndPoint();
	    void UpdateP2PAddress(P2PAddress address);
	    void UpdateAddressInfo(string userID, AgileIPE publicAddress, AgileIPE localAddress);
    }
}
