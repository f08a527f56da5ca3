// Stand-in for the ESFramework library: a small working replacement written from its callers.
namespace ESFramework.Passive
{
    /// <summary>
    /// What a send by the P2P channel does when there is no such channel.
    /// </summary>
    public enum ActionTypeOnNoP2PChannel
    {
        TransferByServer = 0,
        Discard
    }
}
