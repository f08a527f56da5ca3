// Stand-in for the ESFramework library: a small working replacement written from its callers.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ESBasic;
using ESBasic.ObjectManagement.Managers;
using ESFramework.Core;

namespace ESFramework.Engine.Tcp.Server
{
    /// <summary>
    /// Listens on a port and keeps one connection a client; each connection is read on its own
    /// thread.
    /// </summary>
    public class TcpServerEngine
    {
        private TcpListener listener;
        private IContractHelper contractHelper;
        private ObjectManager<IPEndPoint, TcpClient> connections = new ObjectManager<IPEndPoint, TcpClient>();

        public event CbGeneric<IPEndPoint, IMessage> MessageReceived;
        public event CbGeneric<IPEndPoint> ConnectionClosed;

        public TcpServerEngine(IPAddress ip, int port, IContractHelper helper)
        {
            this.listener = new TcpListener(ip, port);
            this.contractHelper = helper;
        }

        public void Start()
        {
            this.listener.Start();
            Thread thread = new Thread(this.AcceptLoop);
            thread.IsBackground = true;
            thread.Start();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = this.listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                IPEndPoint address = (IPEndPoint)client.Client.RemoteEndPoint;
                this.connections.Add(address, client);
                Thread thread = new Thread(() => this.ReadLoop(address, client));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private void ReadLoop(IPEndPoint address, TcpClient client)
        {
            try
            {
                byte[] frame;
                while ((frame = FrameHelper.Read(client.GetStream())) != null)
                {
                    IMessage msg = this.contractHelper.ParseMessage(frame);
                    if (this.MessageReceived != null)
                    {
                        this.MessageReceived(address, msg);
                    }
                }
            }
            catch (Exception)
            {
                // A broken connection, or a message that could not be handled, closes it.
            }
            this.connections.Remove(address);
            client.Close();
            if (this.ConnectionClosed != null)
            {
                this.ConnectionClosed(address);
            }
        }

        /// <summary>
        /// Passed over when no connection is open at that address.
        /// </summary>
        public void SendMessage(IPEndPoint address, IMessage msg)
        {
            TcpClient client = this.connections.Get(address);
            if (client == null)
            {
                return;
            }
            byte[] data = this.contractHelper.SerializeMessage(msg);
            try
            {
                lock (client)
                {
                    FrameHelper.Write(client.GetStream(), data);
                }
            }
            catch (Exception)
            {
                // The connection's reader reports its closing.
            }
        }

        public void CloseConnection(IPEndPoint address)
        {
            TcpClient client = this.connections.Get(address);
            try
            {
                if (client != null)
                {
                    client.Client.Shutdown(SocketShutdown.Both);
                    client.Close();
                }
            }
            catch (ObjectDisposedException)
            {
                // Its reader closed it first.
            }
        }
    }
}
