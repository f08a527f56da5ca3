// Stand-in for the ESFramework library: a small working replacement written from its callers.
namespace ESFramework.Core
{
    public interface IMessageProcesser
    {
        bool CanProcess(int messageType);

        /// <summary>
        /// The reply to send back, or null for none.
        /// </summary>
        IMessage ProcessMessage(IMessage message);
    }
}
