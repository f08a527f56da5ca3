/*
 * Base processors that relay client messages instead of answering them. The broadcast variant
 * treats DestUserID as a group ID and posts the message to every group member except the sender.
 * The P2P variant forwards the message to DestUserID. Both return null, so no reply is produced,
 * and subclasses only decide through CanProcess which message types apply.
 */
using System.Collections.Generic;
using ESFramework.Core;
using ESFramework.Server;
using ESPlus.Application.Group.Server;

namespace ESPlus.Core.Server
{
    public abstract class BaseBroadcastMessageProcesser : IMessageProcesser
    {        
        public abstract bool CanProcess(int messageType);

        private IRegularSender sender = null;
        public IRegularSender RegularSender
        {
            set { sender = value; }
        }

        private IGroupManager groupManager;
        public IGroupManager GroupManager
        {
            set { groupManager = value; }
        }

        public virtual IMessage ProcessMessage(IMessage reqMsg)
        {
            string groupID = reqMsg.Header.DestUserID;
            IList<string> memberList= new List<string>();
            // The sender is excluded, so it does not receive its own broadcast. RegularSender and
            // GroupManager must be set before the first message arrives.
            foreach (string userID in groupManager.GetGroupMembers(groupID))
            {
                if (userID != reqMsg.Header.UserID)
                {
                    memberList.Add(userID);
                }
            }

            sender.PostMessage(reqMsg, memberList);

            return null;
        }
        
    }    

    public abstract class BaseP2PMessageProcesser : IMessageProcesser
    {
        public abstract bool CanProcess(int messageType);

        private IRegularSender sender = null;
        public IRegularSender RegularSender
        {
            set { sender = value; }
        }

        public IMessage ProcessMessage(IMessage reqMsg)
        {            
            // RegularSender must be set first. The message is forwarded unchanged to the user
            // named in its header.
            sender.SendMessage(reqMsg, reqMsg.Header.DestUserID);          

            return null;
        }
    }   
}
