/*
 * Three channel choices for customized information; P2PChannelFirst is zero and therefore the
 * default value.
 */
namespace ESPlus.Application.CustomizeInfo.Passive
{
    public enum ChannelMode
    {
        P2PChannelFirst = 0,
        TransferByServer,
        ByP2PChannel
    }
}
