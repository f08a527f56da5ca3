/*
 * Starts a RapidServerEngine on loopback, wired to a DynamicGroupManager and a CustomizeHandler.
 * It picks a free port by binding a TcpListener to port 0 and releasing it. The engine settings
 * are applied around Engine.Initialize, and after it the group manager and handler are initialized
 * with objects the engine exposes. Logon returns a connected TestClient, and WaitUntil polls for
 * conditions that are met only after asynchronous work.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using ESFramework.Demos.DynamicGroup.Server;
using ESFramework.Server.UserManagement;
using ESPlus.Rapid;

namespace Tests
{
    /// <summary>
    /// The server joined as Program.Main joins it, on 127.0.0.1 and a free port.
    /// </summary>
    internal class TestServer
    {
        public RapidServerEngine Engine = new RapidServerEngine();
        public DynamicGroupManager GroupManager = new DynamicGroupManager();
        public int Port;

        public TestServer(RelogonMode relogonMode = RelogonMode.AutoLogoff, bool groupNotifyEnabled = true)
        {
            // Port 0 lets the system choose a free port. The listener stops right away so the
            // engine can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            CustomizeHandler customizeHandler = new CustomizeHandler();
            this.Engine.UseAsP2PServer = false;
            this.Engine.ListenIP = IPAddress.Loopback;
            this.Engine.GroupManager = this.GroupManager;
            this.Engine.Initialize(this.Port, customizeHandler);
            // These settings go on objects the engine exposes, so they are applied after its
            // Initialize.
            this.Engine.GroupController.GroupNotifyEnabled = groupNotifyEnabled;
            this.Engine.UserManager.RelogonMode = relogonMode;
            // These two Initialize calls take Engine.UserManager and Engine.CustomizeController,
            // so they follow Engine.Initialize.
            this.GroupManager.Initialize(this.Engine.UserManager);
            customizeHandler.Initialize(this.GroupManager, this.Engine.CustomizeController);
        }

        public TestClient Logon(string userID)
        {
            TestClient client = new TestClient();
            // This returns the logon response, and a client comes back even when the result is
            // Failed, as in the Reject test.
            client.Response = client.Engine.Initialize(userID, "127.0.0.1", this.Port, client);
            return client;
        }

        /// <summary>
        /// Waits up to five seconds for the condition.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Checks every 20 ms for up to 5000 ms.
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                System.Threading.Thread.Sleep(20);
            }
            // One last check, so a condition that becomes true at the deadline still counts.
            return condition();
        }
    }
}
