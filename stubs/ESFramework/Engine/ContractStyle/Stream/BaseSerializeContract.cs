// Stand-in for the ESFramework library: a small working replacement written from its callers.
using System;

namespace ESFramework.Engine.ContractStyle.Stream
{
    [Serializable]
    public abstract class BaseSerializeContract
    {
    }
}
