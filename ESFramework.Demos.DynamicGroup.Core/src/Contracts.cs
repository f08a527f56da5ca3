/*
 * Defines the data carried between peers in a dynamic group chat demo. TextChatContract holds one
 * chat message: its text, send time, an emotion map, a foreign-object flag, and the sender's font
 * and color. GroupContract holds only a group ID. A static class of integer constants names the
 * group message kinds: create, join, destroy, quit, someone-joined, someone-quit and group chat.
 * None of the types share state; each is a plain property bag.
 */
using System;

namespace ESFramework.Demos.DynamicGroup.Core
{

    #region 聊天文本的数据协议
    /// <summary>
    /// The runtime serializer needs this attribute on the type, and every field must also be of a
    /// serializable type, so any new field must meet the same rule.
    /// </summary>
    [Serializable]
    public class TextChatContract : ESFramework.Engine.ContractStyle.Stream.BaseSerializeContract
    {
        /// <summary>
        /// The initializer runs in every constructor, so each message is stamped with the local
        /// time it was built unless a caller later sets it.
        /// </summary>
        private DateTime timeSended = DateTime.Now;

        /// <summary>
        /// 发送时间。
        /// </summary>
        public DateTime TimeSended
        {
            get { return timeSended; }
            set { timeSended = value; }
        }
        
        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        private string text = null;

        /// <summary>
        /// 即时消息的文本。
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        private bool containsForeignObject = false;

        /// <summary>
        /// 文本中是否包含外来对象。
        /// </summary>
        public bool ContainsForeignObject
        {
            get { return containsForeignObject; }
            set { containsForeignObject = value; }
        }

        /// <summary>
        /// Maps int keys to uint values. It is null unless the five-argument constructor or the
        /// setter supplies it, so readers must check it first.
        /// </summary>
        private ESBasic.Collections.SortedArray<int, uint> localEmotionArray = null;

        /// <summary>
        /// 本地动态表情的数组。
        /// </summary>
        public ESBasic.Collections.SortedArray<int, uint> LocalEmotionArray
        {
            get { return localEmotionArray; }
            set { localEmotionArray = value; }
        }

        /// <summary>
        /// Each instance builds its own 9-point font; the five-argument constructor replaces it
        /// with the caller's font without checking for null.
        /// </summary>
        private System.Drawing.Font font = new System.Drawing.Font("宋体", 9);

        /// <summary>
        /// 发送者当前使用的字体。
        /// </summary>
        public System.Drawing.Font Font
        {
            get { return font; }
            set { font = value; }
        }

        private System.Drawing.Color foreColor = System.Drawing.Color.Black;

        /// <summary>
        /// 发送者当前使用的字体颜色。
        /// </summary>
        public System.Drawing.Color ForeColor
        {
            get { return foreColor; }
            set { foreColor = value; }
        }

        public TextChatContract()
        {
        }

        public TextChatContract(string _text)
        {
            this.text = _text;
        }

        /// <summary>
        /// Does not touch timeSended, so the construction-time stamp from the field initializer is
        /// kept.
        /// </summary>
        public TextChatContract(string _text, bool _containsForeignObject, ESBasic.Collections.SortedArray<int, uint> _ary, System.Drawing.Font _font, System.Drawing.Color _foreColor)
        {
            this.text = _text;
            this.containsForeignObject = _containsForeignObject;
            this.localEmotionArray = _ary;
            this.font = _font;
            this.foreColor = _foreColor;
        }
        
    }
    #endregion

    #region Group Contracts
    /// <summary>
    /// Holds only a group ID. Unlike TextChatContract, it has no default values beyond null.
    /// </summary>
    public class GroupContract
    {
        private string groupID;
        /// <summary>
        /// 群的ID。
        /// </summary>
        public string GroupID
        {
            get { return groupID; }
            set { groupID = value; }
        }

        /// <summary>
        /// Leaves groupID null until the property is set.
        /// </summary>
        public GroupContract()
        {
           
        }

        public GroupContract(string _groupID)
        {
            this.groupID = _groupID;
        }
    }
    #endregion

    #region 群消息类型。
    /// <summary>
    /// 群主要有创建，解散，加入，退出几个功能。
    /// </summary>
    public static class GroupInformationTypes
    {
        /// <summary>
        /// 创建群。
        /// </summary>
        public const int CreateGroup = 0;
               
        /// <summary>
        /// 加入一个群。
        /// </summary>
        public const int JoinGroup = 1;

        /// <summary>
        /// 解散群，群被销毁。
        /// </summary>
        public const int DestroyGroup = 2;

        /// <summary>
        /// 退出群。
        /// </summary>
        public const int QuitGroup = 3;

        /// <summary>
        /// 有人加入群。
        /// </summary>
        public const int SomeoneJoinGroup = 4;

        /// <summary>
        /// 有人退出群。
        /// </summary>
        public const int SomeoneQuitGroup = 5;

        /// <summary>
        /// 群聊天。
	    /// </summary>
        public const int GroupChat = 100;
        
    }
    #endregion

   

}
