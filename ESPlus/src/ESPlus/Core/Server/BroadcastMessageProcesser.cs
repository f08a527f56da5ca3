/*
 * Two broadcast processors that differ only in how CanProcess matches message types. One asks an
 * IMessageTypeRoom. The other searches a sorted array built from a plain list, and that array
 * starts empty, so every type is rejected until MessageTypeList is set.
 */
using System;
using System.Collections.Generic;
using ESPlus.Core;
using ESPlus.Core.Server;
using ESBasic.Collections;

namespace ESPlus.Core.Server
{
    public class BroadcastMessageProcesser : BaseBroadcastMessageProcesser
    {
        private IMessageTypeRoom messageTypeRoom;
        public IMessageTypeRoom MessageTypeRoom
        {
            get { return messageTypeRoom; }
            set { messageTypeRoom = value; }
        }                

        public override bool CanProcess(int messageType)
        {            
            // MessageTypeRoom must be set before use, or this throws.
            return this.messageTypeRoom.Contains(messageType); 
        }    
    }

    public class BroadcastMessageProcesser4Discrete : BaseBroadcastMessageProcesser
    {
        private SortedArray<int> messageTypeRoom = new SortedArray<int>();

        public List<int> MessageTypeList
        {
            // Each assignment replaces the whole set instead of adding to it.
            set { messageTypeRoom = new SortedArray<int>(value); }
        }             

        public override bool CanProcess(int messageType)
        {
            return this.messageTypeRoom.Contains(messageType);
        }   
    }
}
