using System.Collections.Concurrent;
using ESFramework.Core;
using ESFramework.Engine.Tcp.Passive;
using ESPlus.Core;

namespace Tests
{
    /// <summary>
    /// A client logged on straight through the transport, recording the group room's messages
    /// that reach it, which RapidPassiveEngine does not hand on.
    /// </summary>
    internal class GroupRoomCapture : IMessageProcesser
    {
        private GroupMessageTypeRoom groupMessageTypeRoom = new GroupMessageTypeRoom();
        private BlockingCollection<string> received = new BlockingCollection<string>();

        public GroupRoomCapture(TestServer server, string userID)
        {
            PlusContractHelper contractHelper = new PlusContractHelper();
            BasicMessageTypeRoom basicMessageTypeRoom = new BasicMessageTypeRoom();
            TcpPassiveEngine engine = new TcpPassiveEngine(contractHelper);
            engine.AddProcesser(this);
            engine.Initialize("127.0.0.1", server.Port);
            engine.CommitRequest(contractHelper.CreateMessage<NullBodyContract>(userID, basicMessageTypeRoom.Logon, null), basicMessageTypeRoom.LogonResponse);
        }

        /// <summary>
        /// The next message as "online ID" or "offline ID", or null when none comes in time.
        /// </summary>
        public string Next(int timeoutMs = 5000)
        {
            string line;
            return this.received.TryTake(out line, timeoutMs) ? line : null;
        }

        public bool CanProcess(int messageType)
        {
            return this.groupMessageTypeRoom.Contains(messageType);
        }

        public IMessage ProcessMessage(IMessage message)
        {
            string state = message.Header.MessageType == this.groupMessageTypeRoom.GroupmateOnline ? "online " : "offline ";
            this.received.Add(state + message.Header.UserID);
            return null;
        }
    }
}
