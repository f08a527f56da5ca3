/*
 * Builds, parses and frames the messages both engines exchange. The CreateMessage overloads funnel
 * into the header-based one, which serializes the body; SerializeMessage joins header and body
 * bytes and ParseMessage splits them again, so the two must stay symmetric. ParseBody and
 * CreateMessage use the same property serializer, so a body type must round-trip through it.
 */
using System;
using System.Threading;
using CompactSerialization;
using ESFramework;
using ESFramework.Core;
using ESPlus.Serialization;
using MessageHeaders;

namespace ESPlus.Core
{
    /// <summary>
    /// Headers are TextMessageHeader, written by CompactFieldSerializer; bodies are written by
    /// CompactPropertySerializer. A message's bytes are its header's and then its body's.
    /// </summary>
    public class PlusContractHelper : IPlusContractHelper
    {
        /// <summary>
        /// Static, so every instance in the process draws IDs from one counter; Interlocked keeps
        /// concurrent increments unique, the first ID is 1, and after int.MaxValue it wraps to
        /// int.MinValue.
        /// </summary>
        private static int lastMessageID = 0;

        public IMessage CreateMessage<T>(string userID, int messageType, T body)
        {
            return this.CreateMessage<T>(userID, messageType, body, NetServer.ServerUserID);
        }

        public IMessage CreateMessage<T>(string userID, int messageType, T body, string destUserID)
        {
            int messageID = Interlocked.Increment(ref lastMessageID);
            return this.CreateMessage<T>(new TextMessageHeader(userID, messageType, destUserID, messageID), body);
        }

        public IMessage CreateMessage<T>(IMessageHeader header, T body)
        {
            return new Message(header, CompactPropertySerializer.Default.Serialize<T>(body));
        }

        public T ParseBody<T>(IMessage msg)
        {
            return CompactPropertySerializer.Default.Deserialize<T>(msg.Body, 0);
        }

        public IMessageHeader CloneAndOverturnSourceDest(IMessageHeader header)
        {
            // The header must implement ICloneable or the cast throws; the swap reads from the
            // original header, so neither field is overwritten before it is copied.
            IMessageHeader clone = (IMessageHeader)((ICloneable)header).Clone();
            clone.UserID = header.DestUserID;
            clone.DestUserID = header.UserID;
            return clone;
        }

        public byte[] SerializeMessage(IMessage msg)
        {
            // Only a TextMessageHeader can be framed; any other header type makes the cast throw.
            byte[] header = CompactFieldSerializer.GetInstance().Serialize<TextMessageHeader>((TextMessageHeader)msg.Header);
            byte[] buff = new byte[header.Length + msg.Body.Length];
            header.CopyTo(buff, 0);
            msg.Body.CopyTo(buff, header.Length);
            return buff;
        }

        public IMessage ParseMessage(byte[] buff)
        {
            // The header's own length prefix tells where the body starts.
            int bodyOffset = 4 + BitConverter.ToInt32(buff, 0);
            byte[] body = new byte[buff.Length - bodyOffset];
            Buffer.BlockCopy(buff, bodyOffset, body, 0, body.Length);
            return new Message(CompactFieldSerializer.GetInstance().Deserialize<TextMessageHeader>(buff, 0), body);
        }
    }
}
