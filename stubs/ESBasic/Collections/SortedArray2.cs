// Stand-in for the ESBasic library: only the type that TextChatContract declares.
using System;

namespace ESBasic.Collections
{
    [Serializable]
    public class SortedArray<TKey, TValue>
    {
    }
}
