/*
 * Tests the group server's custom information through real loopback clients. Each test logs
 * TestClient instances on to a fresh TestServer, sends group contracts with CustomizeOutter, and
 * then checks three things: the replies, the lines each client records, and the server's
 * DynamicGroupManager. Group serializes a group ID into the contract bytes that every group
 * request carries, and Join turns the boolean bytes answered to a JoinGroup query back into a
 * bool. A null from Next(300) stands for "nothing arrived within 300 ms".
 */
using System;
using System.Text;
using ESFramework.Demos.DynamicGroup.Core;
using ESPlus.Serialization;
using Xunit;

namespace Tests
{
    public class CustomMessageTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own server on
        /// its own port.
        /// </summary>
        private TestServer server = new TestServer();

        private static byte[] Group(string groupID)
        {
            return CompactPropertySerializer.Default.Serialize(new GroupContract(groupID));
        }

        private static bool Join(TestClient client, string groupID)
        {
            // The reply is read with BitConverter.ToBoolean at offset 0, so a reply of
            // BitConverter.GetBytes(true) gives true.
            return BitConverter.ToBoolean(client.Engine.CustomizeOutter.Query(GroupInformationTypes.JoinGroup, Group(groupID)), 0);
        }

        [Fact]
        public void CreatedGroupIsJoinedAndItsMembersAreToldOfNewcomers()
        {
            TestClient alice = this.server.Logon("alice");
            TestClient bob = this.server.Logon("bob");

            alice.Engine.CustomizeOutter.Send(GroupInformationTypes.CreateGroup, Group("g1"));

            Assert.True(Join(alice, "g1"));
            Assert.True(Join(bob, "g1"));
            // Alice is already a member, so she gets a line made by
            // TestClient.HandleInformationFromServer: "server", the type, then the body text
            // "bob".
            Assert.Equal("server " + GroupInformationTypes.SomeoneJoinGroup + " bob", alice.Next());
            // Bob is not told of his own join.
            Assert.Null(bob.Next(300));
        }

        [Fact]
        public void JoinOfAMissingGroupAnswersFalse()
        {
            Assert.False(Join(this.server.Logon("alice"), "none"));
        }

        [Fact]
        public void InformationNeedingAckIsAcknowledgedAfterItIsHandled()
        {
            TestClient alice = this.server.Logon("alice");

            // SendCertainly returns only once the server has acknowledged, so the group exists by
            // the assert without any polling.
            alice.Engine.CustomizeOutter.SendCertainly(GroupInformationTypes.CreateGroup, Group("g1"));

            Assert.NotNull(this.server.GroupManager.GetGroupMembers("g1"));
        }

        [Fact]
        public void QuitIsToldToTheRemainingMembers()
        {
            TestClient alice = this.server.Logon("alice");
            TestClient bob = this.server.Logon("bob");
            alice.Engine.CustomizeOutter.Send(GroupInformationTypes.CreateGroup, Group("g1"));
            Join(alice, "g1");
            Join(bob, "g1");
            // Takes alice's notice of bob's join off her queue, so the next line read is the quit
            // notice.
            alice.Next();

            bob.Engine.CustomizeOutter.Send(GroupInformationTypes.QuitGroup, Group("g1"));

            Assert.Equal("server " + GroupInformationTypes.SomeoneQuitGroup + " bob", alice.Next());
            Assert.Equal(new[] { "alice" }, this.server.GroupManager.GetGroupMembers("g1"));
        }

        [Fact]
        public void DestroyedGroupCannotBeJoined()
        {
            TestClient alice = this.server.Logon("alice");
            TestClient bob = this.server.Logon("bob");
            alice.Engine.CustomizeOutter.Send(GroupInformationTypes.CreateGroup, Group("g1"));
            Join(alice, "g1");

            // Bob did not create g1, and the test expects his destroy request to leave the group
            // in place.
            bob.Engine.CustomizeOutter.SendCertainly(GroupInformationTypes.DestroyGroup, Group("g1"));
            Assert.NotNull(this.server.GroupManager.GetGroupMembers("g1"));

            alice.Engine.CustomizeOutter.Send(GroupInformationTypes.DestroyGroup, Group("g1"));

            Assert.False(Join(alice, "g1"));
        }

        [Fact]
        public void QueryAndSendCertainlyToAnotherUserAreRelayedBothWays()
        {
            TestClient alice = this.server.Logon("alice");
            TestClient bob = this.server.Logon("bob");

            // Bob's TestClient.HandleQuery answers the relayed query by putting "re " in front of
            // the body.
            byte[] answer = alice.Engine.CustomizeOutter.Query("bob", 7, Encoding.UTF8.GetBytes("hi"));
            alice.Engine.CustomizeOutter.SendCertainly("bob", 8, Encoding.UTF8.GetBytes("sure"));

            Assert.Equal("re hi", Encoding.UTF8.GetString(answer));
            Assert.Equal("alice 8 sure", bob.Next());
            // The SendCertainly brings alice no line of her own.
            Assert.Null(alice.Next(300));
        }
    }
}
