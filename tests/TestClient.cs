/*
 * Records what the server side delivers to one client. RapidPassiveEngine calls this
 * ICustomizeHandler, and each one-way callback appends one text line to a blocking queue. Tests
 * pull these lines with Next in arrival order. Queries are answered on the spot: one from a user
 * gets "re " in front of its body, and one from the server gets null.
 */
using System.Collections.Concurrent;
using System.Text;
using ESPlus.Application.Basic;
using ESPlus.Application.CustomizeInfo.Passive;
using ESPlus.Rapid;

namespace Tests
{
    /// <summary>
    /// A client on RapidPassiveEngine whose handler records what reaches it, one line each.
    /// </summary>
    internal class TestClient : ICustomizeHandler
    {
        public RapidPassiveEngine Engine = new RapidPassiveEngine();
        /// <summary>
        /// TestServer.Logon sets this from Engine.Initialize's result.
        /// </summary>
        public ResLogonContract Response;
        /// <summary>
        /// The engine's threads add lines here while the test thread waits in TryTake.
        /// </summary>
        private BlockingCollection<string> received = new BlockingCollection<string>();
        /// <summary>
        /// Holds the raw bytes of the last broadcast, because its line decodes them as UTF-8 and so
        /// loses binary bodies.
        /// </summary>
        public byte[] LastBroadcast;

        /// <summary>
        /// The next line received, or null when none comes within the time-out.
        /// </summary>
        public string Next(int timeoutMs = 5000)
        {
            string line;
            // TryTake returns false once the time-out passes, and that becomes null; the default
            // wait is 5000 ms.
            return this.received.TryTake(out line, timeoutMs) ? line : null;
        }

        private static string Text(byte[] info)
        {
            // A null body becomes the word "null", so "alice 8 null" stays distinct from an empty
            // body, "alice 8 ".
            return info == null ? "null" : Encoding.UTF8.GetString(info);
        }

        public void HandleInformationFromServer(int informationType, byte[] info)
        {
            this.received.Add("server " + informationType + " " + Text(info));
        }

        public void HandleInformation(string sourceUserID, int informationType, byte[] info)
        {
            this.received.Add(sourceUserID + " " + informationType + " " + Text(info));
        }

        public void HandleBroadcastFromServer(string groupID, int informationType, byte[] info)
        {
            this.received.Add("server@" + groupID + " " + informationType + " " + Text(info));
        }

        public void HandleBroadcast(string broadcasterID, string groupID, int informationType, byte[] info)
        {
            this.LastBroadcast = info;
            this.received.Add(broadcasterID + "@" + groupID + " " + informationType + " " + Text(info));
        }

        public byte[] HandleQueryFromServer(int informationType, byte[] info)
        {
            return null;
        }

        public byte[] HandleQuery(string sourceUserID, int informationType, byte[] info)
        {
            // For example, the body "hi" is answered with "re hi".
            return Encoding.UTF8.GetBytes("re " + Text(info));
        }
    }
}
