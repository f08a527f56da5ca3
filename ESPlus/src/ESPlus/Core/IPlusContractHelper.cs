using ESFramework.Core;

namespace ESPlus.Core
{
    public interface IPlusContractHelper : IContractHelper
    {
        /// <summary>
        /// Addressed to the server.
        /// </summary>
        IMessage CreateMessage<T>(string userID, int messageType, T body);
        IMessage CreateMessage<T>(string userID, int messageType, T body, string destUserID);
        IMessage CreateMessage<T>(IMessageHeader header, T body);
        T ParseBody<T>(IMessage msg);

        /// <summary>
        /// A copy of the header, message ID included, with source and destination swapped.
        /// </summary>
        IMessageHeader CloneAndOverturnSourceDest(IMessageHeader header);
    }
}
