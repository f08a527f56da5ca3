/*
 * Holds the routing fields of a text-style message: the sender, the receiver, the message type and
 * the message ID. The class is serializable and cloneable, so a header can be copied and the copy
 * changed without touching the original. ClientType is fixed at its default and StringEncoder
 * always returns the shared default encoder, so a header does not carry its own value for either.
 */
using System;
using ESFramework.Core;
using ESFramework;
using ESFramework.Engine.ContractStyle.Text;

namespace MessageHeaders
{
    [Serializable]
    internal class TextMessageHeader : IMessageHeader, ITextMessageHeader, ICloneable
    {
        private string userID;
        private int messageType;
        /// <summary>
        /// Starts as an empty string rather than null, so a header built with the parameterless
        /// constructor has an empty destination.
        /// </summary>
        private string destUserID = "";
        private int messageID = 0;
        /// <summary>
        /// 构造Message头
        /// </summary>
        public TextMessageHeader()
        {
        }

        /// <summary>
        /// 构造Message头
        /// </summary>
        /// <param name="_userID">消息源ID</param>
        /// <param name="_messageType">消息类型</param>
        /// <param name="_destID">目的ID</param>
        /// <param name="_messageID">消息ID</param>
        public TextMessageHeader(string _userID, int _messageType, string _destID, int _messageID)
        {
            // Three fields are set through their properties, and messageID is set directly on its
            // field. The result is the same, because each setter only stores the value.
            this.MessageType = _messageType;
            this.UserID = _userID;
            this.messageID = _messageID;
            this.DestUserID = _destID;
        }
        #region ComeFrom ICloneable
        public object Clone()
        {
            // MemberwiseClone makes a shallow copy. Every field is an int or an immutable string,
            // so setting a field on the clone leaves the original unchanged.
            return this.MemberwiseClone();
        }
        #endregion
        #region IMessageHeader 成员

        /// <summary>
        /// 消息来源
        /// </summary>
        public string UserID
        {
            get
            {
                return this.userID;
            }
            set
            {
                this.userID = value;
            }
        }

       
        public string DestUserID
        {
            get
            {
                return this.destUserID;
            }
            set
            {
                this.destUserID = value;
            }
        }

        /// <summary>
        /// 消息类型
        /// </summary>
        public int MessageType
        {
            get
            {
                return this.messageType;
            }
            set
            {
                this.messageType = value;
            }
        }

        /// <summary>
        /// 用于交互判断消息能否顺畅接收
        /// </summary>
        public int MessageID
        {
            get
            {
                return this.messageID;
            }
            set
            {
                this.messageID = value;
            }
        }
        /// <summary>
        /// 不启用此项被舍弃
        /// </summary>
        public ClientType ClientType
        {
            get
            {
                return default(ClientType);
            }
            // Writes are ignored, so reading the property always returns default(ClientType),
            // whatever was assigned.
            set
            {
            }
        }
        /// <summary>
        /// 使用DefaultStringEncoder.Instance
        /// </summary>
        public IStringEncoder StringEncoder
        {
            get { return DefaultStringEncoder.Instance;}
        }
        #endregion
    }
}
