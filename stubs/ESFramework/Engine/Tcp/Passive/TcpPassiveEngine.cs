// Stand-in for the ESFramework library: a small working replacement written from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ESFramework.Core;
using ESFramework.Passive;

namespace ESFramework.Engine.Tcp.Passive
{
    /// <summary>
    /// The client's connection to the server. Each incoming message either completes a waiting
    /// request or goes to the first processer that can process it; a reply it returns is sent
    /// back. There is no P2P channel.
    /// </summary>
    public class TcpPassiveEngine : IMessageTransceiver
    {
        private TcpClient client;
        private IContractHelper contractHelper;
        private List<IMessageProcesser> processers = new List<IMessageProcesser>();
        private Dictionary<string, IMessage> waiting = new Dictionary<string, IMessage>();
        private bool closed = false;

        private const int WaitResponseTimeoutInSecs = 30;

        public TcpPassiveEngine(IContractHelper helper)
        {
            this.contractHelper = helper;
        }

        public void AddProcesser(IMessageProcesser processer)
        {
            this.processers.Add(processer);
        }

        public void Initialize(string serverIP, int serverPort)
        {
            this.client = new TcpClient();
            this.client.Connect(serverIP, serverPort);
            Thread thread = new Thread(this.ReadLoop);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Close()
        {
            this.client.Close();
        }

        private void ReadLoop()
        {
            try
            {
                byte[] frame;
                while ((frame = FrameHelper.Read(this.client.GetStream())) != null)
                {
                    IMessage msg = this.contractHelper.ParseMessage(frame);
                    if (!this.Complete(msg))
                    {
                        this.Dispatch(msg);
                    }
                }
            }
            catch (Exception)
            {
                // The connection is broken or closed.
            }
            lock (this.waiting)
            {
                this.closed = true;
                Monitor.PulseAll(this.waiting);
            }
        }

        private void Dispatch(IMessage msg)
        {
            foreach (IMessageProcesser processer in this.processers)
            {
                if (processer.CanProcess(msg.Header.MessageType))
                {
                    IMessage reply = processer.ProcessMessage(msg);
                    if (reply != null)
                    {
                        this.CommitRequest(reply);
                    }
                    return;
                }
            }
        }

        private static string GetKey(int messageType, int messageID)
        {
            return messageType + "-" + messageID;
        }

        private bool Complete(IMessage msg)
        {
            string key = GetKey(msg.Header.MessageType, msg.Header.MessageID);
            lock (this.waiting)
            {
                if (!this.waiting.ContainsKey(key) || this.waiting[key] != null)
                {
                    return false;
                }
                this.waiting[key] = msg;
                Monitor.PulseAll(this.waiting);
                return true;
            }
        }

        public void CommitRequest(IMessage msg)
        {
            byte[] data = this.contractHelper.SerializeMessage(msg);
            lock (this.client)
            {
                FrameHelper.Write(this.client.GetStream(), data);
            }
        }

        /// <summary>
        /// Throws TimeoutException when no reply comes within WaitResponseTimeoutInSecs, and
        /// IOException when the connection closes first.
        /// </summary>
        public IMessage CommitRequest(IMessage msg, int responseType)
        {
            string key = GetKey(responseType, msg.Header.MessageID);
            DateTime deadline = DateTime.Now.AddSeconds(WaitResponseTimeoutInSecs);
            lock (this.waiting)
            {
                this.waiting[key] = null;
            }
            try
            {
                this.CommitRequest(msg);
                lock (this.waiting)
                {
                    while (this.waiting[key] == null)
                    {
                        if (this.closed)
                        {
                            throw new IOException("The connection is closed.");
                        }
                        TimeSpan left = deadline - DateTime.Now;
                        if (left <= TimeSpan.Zero)
                        {
                            throw new TimeoutException("No reply of type " + responseType + ".");
                        }
                        Monitor.Wait(this.waiting, left);
                    }
                    return this.waiting[key];
                }
            }
            finally
            {
                lock (this.waiting)
                {
                    this.waiting.Remove(key);
                }
            }
        }

        public IMessage CommitRequestToServer(IMessage msg, int? responseType)
        {
            if (responseType == null)
            {
                this.CommitRequest(msg);
                return null;
            }
            return this.CommitRequest(msg, responseType.Value);
        }

        public void CommitByP2PChannel(IMessage msg, ActionTypeOnNoP2PChannel actionType)
        {
            if (actionType == ActionTypeOnNoP2PChannel.TransferByServer)
            {
                this.CommitRequest(msg);
            }
        }
    }
}
