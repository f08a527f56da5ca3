// Stand-in for the ESFramework library: a small working replacement written from its callers.
namespace ESFramework.Core
{
    /// <summary>
    /// Turns whole messages into bytes and back for the engines.
    /// </summary>
    public interface IContractHelper
    {
        byte[] SerializeMessage(IMessage msg);
        IMessage ParseMessage(byte[] buff);
    }
}
