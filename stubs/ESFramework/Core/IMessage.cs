// Stand-in for the ESFramework library: a small working replacement written from its callers.
namespace ESFramework.Core
{
    /// <summary>
    /// A header and the body's bytes.
    /// </summary>
    public interface IMessage
    {
        IMessageHeader Header { get; }
        byte[] Body { get; }
    }
}
