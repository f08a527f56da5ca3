namespace ESPlus.FileTransceiver
{
    /// <summary>
    /// 传输中断类型。
    /// </summary>
    public enum FileTransDisrupttedType
    {
        /// <summary>
        /// 拒收。
        /// </summary>
        RejectAccepting,

        /// <summary>
        /// 主动结束。
        /// </summary>
        ActiveCancel,

        /// <summary>
        /// 被动结束。
        /// </summary>
        DestCancel,

        /// <summary>
        /// 对方已经下线。
        /// </summary>
        DestOffline,

        /// <summary>
        /// 可靠的P2P通道已关闭。
        /// </summary>
        ReliableP2PChannelClosed,

        /// <summary>
        /// 自己下线。
        /// </summary>
        SelfOffline,

        /// <summary>
        /// 内部异常。
        /// </summary>
        InnerError,

        /// <summary>
        /// 导致对方内部异常。
        /// </summary>
        DestInnerError
    }
}
