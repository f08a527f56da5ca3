/*
 * Internal host for UDP P2P channels, built on IP2PChannelManager. It connects to a peer's
 * UserAddressInfo either synchronously or asynchronously, and raises events carrying a
 * P2PChannelState when channels open or close. Callers report lifecycle changes to it: a peer user
 * going offline, the local side going offline, and a successful local rebuild. State can be read
 * for one channel host ID or for all of them as a dictionary.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using ESBasic;
using ESFramework.Passive;
using ESPlus.Application.P2PSession.Passive;

namespace ESPlus.Application.P2PSession
{
    internal interface IP2PUdpChannelHost : IP2PChannelManager
    {
        event CbGeneric<P2PChannelState> P2PChannelOpened;

        event CbGeneric<P2PChannelState> P2PChannelClosed;

        int LocalPortBinding { get; }

        bool EnableChannelWhenEstablished { get; set; }

        bool IsP2PChannelExist(string clientID);

        void P2PConnect(UserAddressInfo destAddr);

        void P2PConnectAsyn(UserAddressInfo destAddr);

        void UserOffline(string userID);

        void OnSelfOffline();

        void OnSelfRebuildSucceed();

      
        Dictionary<string, P2PChannelState> GetP2PChannelState();

        
        P2PChannelState GetP2PChannelState(string channelHostID);
    }
}
