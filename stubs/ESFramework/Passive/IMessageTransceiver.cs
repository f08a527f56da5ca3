// Stand-in for the ESFramework library: a small working replacement written from its callers.
using ESFramework.Core;

namespace ESFramework.Passive
{
    public interface IMessageTransceiver
    {
        void CommitRequest(IMessage msg);

        /// <summary>
        /// Waits for the reply of that type under the message's ID and returns it.
        /// </summary>
        IMessage CommitRequest(IMessage msg, int responseType);

        /// <summary>
        /// Goes through the server even where a P2P channel exists; waits as CommitRequest does
        /// when a response type is given.
        /// </summary>
        IMessage CommitRequestToServer(IMessage msg, int? responseType);

        void CommitByP2PChannel(IMessage msg, ActionTypeOnNoP2PChannel actionType);
    }
}
