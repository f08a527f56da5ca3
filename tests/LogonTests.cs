/*
 * Tests the logon response, the server window's user list and both relogon modes. A JoinGroup
 * query for a group that was never created serves as a round trip: it answers false bytes on a
 * live connection and throws on one that was logged off.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ESFramework.Demos.DynamicGroup.Core;
using ESFramework.Server.UserManagement;
using ESPlus.Application.Basic;
using ESPlus.Serialization;
using ESPlus.Widgets;
using Xunit;

namespace Tests
{
    public class LogonTests
    {
        private static byte[] JoinGroupQuery(TestClient client, string groupID)
        {
            return client.Engine.CustomizeOutter.Query(GroupInformationTypes.JoinGroup, CompactPropertySerializer.Default.Serialize(new GroupContract(groupID)));
        }

        [Fact]
        public void LoggedOnUserIsListedInTheWindowUntilItDisconnects()
        {
            TestServer server = new TestServer();
            // The form is built before the logon, and the list in its first control is expected to
            // show alice after it.
            ListBox list = (ListBox)new MainServerForm(server.Engine).Controls[0];

            TestClient alice = server.Logon("alice");

            Assert.Equal(LogonResult.Succeed, alice.Response.LogonResult);
            Assert.True(alice.Response.GroupEnabled);
            Assert.False(alice.Response.P2PEnabled);
            Assert.Equal(new[] { "alice" }, list.Items.Cast<string>());
            alice.Engine.Close();
            // Removal follows the disconnect, so this polls.
            Assert.True(TestServer.WaitUntil(() => list.Items.Count == 0));
        }

        [Fact]
        public void RelogonUnderAutoLogoffLogsTheFirstConnectionOff()
        {
            TestServer server = new TestServer(RelogonMode.AutoLogoff);
            TestClient first = server.Logon("alice");

            TestClient second = server.Logon("alice");

            Assert.Equal(LogonResult.Succeed, second.Response.LogonResult);
            // Under AutoLogoff the first connection is pushed out, so its query throws.
            Assert.ThrowsAny<Exception>(() => JoinGroupQuery(first, "g1"));
            Assert.Equal(BitConverter.GetBytes(false), JoinGroupQuery(second, "g1"));
        }

        [Fact]
        public void RelogonUnderRejectIsRefused()
        {
            TestServer server = new TestServer(RelogonMode.Reject);
            TestClient first = server.Logon("alice");

            TestClient second = server.Logon("alice");

            Assert.Equal(LogonResult.Failed, second.Response.LogonResult);
            // Under Reject the first connection stays usable.
            Assert.Equal(BitConverter.GetBytes(false), JoinGroupQuery(first, "g1"));
        }
    }
}
