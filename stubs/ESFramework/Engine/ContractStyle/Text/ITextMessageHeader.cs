// Stand-in for the ESFramework library: a small working replacement written from its callers.
using ESFramework.Core;

namespace ESFramework.Engine.ContractStyle.Text
{
    public interface ITextMessageHeader : IMessageHeader
    {
    }
}
