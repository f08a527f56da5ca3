/*
 * Tests group broadcast and groupmate presence notices. ServerWithGroup makes a server whose group
 * g1 is created under the first member and joined by every listed member before anyone logs on.
 * Clients then log on and broadcast or disconnect. Presence notices are read through
 * GroupRoomCapture, because the rapid client does not pass them on.
 */
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using ESFramework.Demos.DynamicGroup.Core;
using Xunit;

namespace Tests
{
    public class GroupChatTests
    {
        private static TestServer ServerWithGroup(bool groupNotifyEnabled, params string[] members)
        {
            TestServer server = new TestServer(groupNotifyEnabled: groupNotifyEnabled);
            // The first member is named as creator, so an empty member list throws
            // IndexOutOfRangeException here.
            server.GroupManager.CreateGroup("g1", members[0]);
            foreach (string member in members)
            {
                // Every member is joined explicitly, the creator included.
                server.GroupManager.JoinGroup("g1", member);
            }
            return server;
        }

        [Fact]
        public void BroadcastReachesTheOtherMembersOnly()
        {
            TestServer server = ServerWithGroup(true, "alice", "bob");
            TestClient alice = server.Logon("alice");
            TestClient bob = server.Logon("bob");
            TestClient carol = server.Logon("carol");

            TextChatContract chat = new TextChatContract("hello");
            chat.ForeColor = Color.Red;
            MemoryStream stream = new MemoryStream();
            // The body is BinaryFormatter output. Bob's line shows it decoded as UTF-8, so it
            // can't be compared as text and is read back from LastBroadcast instead.
            new BinaryFormatter().Serialize(stream, chat);
            alice.Engine.CustomizeOutter.BroadcastInGroup("g1", GroupInformationTypes.GroupChat, stream.ToArray());

            Assert.StartsWith("alice@g1 " + GroupInformationTypes.GroupChat + " ", bob.Next());
            TextChatContract read = (TextChatContract)new BinaryFormatter().Deserialize(new MemoryStream(bob.LastBroadcast));
            Assert.Equal("hello", read.Text);
            Assert.Equal(Color.Red, read.ForeColor);
            // Carol is not a member and alice is the sender, so neither gets a line.
            Assert.Null(carol.Next(300));
            Assert.Null(alice.Next(300));
        }

        [Fact]
        public void GroupmatesAreToldOfConnectingAndDisconnectingOnlyWhenEnabled()
        {
            TestServer server = ServerWithGroup(true, "alice", "bob");
            GroupRoomCapture alice = new GroupRoomCapture(server, "alice");
            TestServer quiet = ServerWithGroup(false, "alice", "bob");
            GroupRoomCapture quietAlice = new GroupRoomCapture(quiet, "alice");

            // Bob logs on and closes on both servers, but only the server with GroupNotifyEnabled
            // true tells alice.
            server.Logon("bob").Engine.Close();
            quiet.Logon("bob").Engine.Close();

            Assert.Equal("online bob", alice.Next());
            Assert.Equal("offline bob", alice.Next());
            Assert.Null(quietAlice.Next(300));
        }

        [Fact]
        public void DisconnectedUserLeavesEveryGroup()
        {
            TestServer server = ServerWithGroup(true, "alice", "bob");
            TestClient alice = server.Logon("alice");
            server.Logon("bob").Engine.Close();
            // Disconnect handling happens after Close returns, so this polls. A count of 1 means
            // only alice is left.
            Assert.True(TestServer.WaitUntil(() => server.GroupManager.GetGroupMembers("g1").Count == 1));

            TestClient bob = server.Logon("bob");
            alice.Engine.CustomizeOutter.BroadcastInGroup("g1", GroupInformationTypes.GroupChat, Encoding.UTF8.GetBytes("still there?"));

            // Bob is back online but was never rejoined, so the broadcast skips him.
            Assert.Null(bob.Next(300));
        }
    }
}
