/*
 * Contract for a message-type room's key space: a settable StartKey, a read-only MaxKeyValue, a
 * list of push keys and an Initialize step.
 */
using System.Collections.Generic;

namespace ESPlus.Core
{
    /// <summary>
    /// 某种类型消息的专属房间。
    /// </summary>
    public interface IMessageTypeRoom
    {
        void Initialize();

        int StartKey { get; set; }
        int MaxKeyValue { get; }

        /// <summary>
        /// 是否对messageType感兴趣。
        /// </summary>
        bool Contains(int messageType);

        IList<int> PushKeyList { get; }
    }
}
