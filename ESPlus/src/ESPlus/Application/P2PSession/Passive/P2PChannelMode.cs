/*
 * Selects TCP, UDP or both for P2P channels; TcpAndUdp is zero and so the default.
 */
namespace ESPlus.Application.P2PSession.Passive
{
    public enum P2PChannelMode
    {
        TcpAndUdp= 0,

        Tcp = 1,

        Udp = 2
    }
}
