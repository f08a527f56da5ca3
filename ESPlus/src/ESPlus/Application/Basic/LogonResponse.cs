/*
 * Carries the server's answer to a logon: the outcome, a failure cause, and three flags for P2P,
 * groups and acting as P2P server. Each value sits in a plain read-write property, and the
 * five-argument constructor sets all of them in order.
 */
namespace ESPlus.Application.Basic
{
    public class LogonResponse
    {
        /// <summary>
        /// These defaults make a bare instance read as a success with no cause and every feature
        /// off, which is what the empty constructor yields.
        /// </summary>
        private LogonResult logonResult = LogonResult.Succeed;
        private string failureCause = null;
        private bool p2PEnabled = false;
        private bool groupEnabled = false;
        private bool useAsP2PServer = false;

        public LogonResponse()
        {
        }

        public LogonResponse(LogonResult result, string _failureCause, bool P2P, bool group, bool _useAsP2PServer)
        {
            this.logonResult = result;
            this.failureCause = _failureCause;
            this.p2PEnabled = P2P;
            this.groupEnabled = group;
            this.useAsP2PServer = _useAsP2PServer;
        }

        public LogonResult LogonResult
        {
            get { return logonResult; }
            set { logonResult = value; }
        }

        public string FailureCause
        {
            get { return failureCause; }
            set { failureCause = value; }
        }

        public bool P2PEnabled
        {
            get { return p2PEnabled; }
            set { p2PEnabled = value; }
        }

        public bool GroupEnabled
        {
            get { return groupEnabled; }
            set { groupEnabled = value; }
        }

        public bool UseAsP2PServer
        {
            get { return useAsP2PServer; }
            set { useAsP2PServer = value; }
        }
    }
}
