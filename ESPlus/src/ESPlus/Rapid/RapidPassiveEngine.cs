/*
 * Client entry point that wires one contract helper and one set of message type rooms into a TCP
 * passive engine. Initialize configures the outgoing CustomizeOutter and the incoming
 * CustomizePassiveProcesser, then connects and makes a blocking logon request, returning the
 * server's answer. Close only closes the TCP engine, which is null until Initialize has run.
 */
using ESFramework.Core;
using ESFramework.Engine.Tcp.Passive;
using ESPlus.Application.Basic;
using ESPlus.Application.CustomizeInfo.Passive;
using ESPlus.Core;

namespace ESPlus.Rapid
{
    /// <summary>
    /// The client: connects to the server, logs on, and sends and receives custom messages.
    /// </summary>
    public class RapidPassiveEngine
    {
        private TcpPassiveEngine tcpPassiveEngine;
        /// <summary>
        /// Created with the engine so CustomizeOutter can be handed out early, but it is wired to a
        /// helper and transceiver only inside Initialize.
        /// </summary>
        private CustomizeOutter customizeOutter = new CustomizeOutter();

        public ICustomizeOutter CustomizeOutter
        {
            get { return customizeOutter; }
        }

        /// <summary>
        /// Connects and logs on as userID; customizeHandler gets the custom messages that reach
        /// this client.
        /// </summary>
        public ResLogonContract Initialize(string userID, string serverIP, int serverPort, ICustomizeHandler customizeHandler)
        {
            PlusContractHelper contractHelper = new PlusContractHelper();
            BasicMessageTypeRoom basicMessageTypeRoom = new BasicMessageTypeRoom();
            CustomizeMessageTypeRoom customizeMessageTypeRoom = new CustomizeMessageTypeRoom();
            basicMessageTypeRoom.Initialize();
            customizeMessageTypeRoom.Initialize();
            this.tcpPassiveEngine = new TcpPassiveEngine(contractHelper);

            this.customizeOutter.CustomizeMessageTypeRoom = customizeMessageTypeRoom;
            this.customizeOutter.PlusContractHelper = contractHelper;
            this.customizeOutter.MessageTransceiver = this.tcpPassiveEngine;
            this.customizeOutter.Initialize(userID);

            CustomizePassiveProcesser processer = new CustomizePassiveProcesser();
            processer.CustomizeMessageTypeRoom = customizeMessageTypeRoom;
            processer.PlusContractHelper = contractHelper;
            processer.MessageTransceiver = this.tcpPassiveEngine;
            processer.CustomizeHandler = customizeHandler;
            // The processer is registered before connecting, so messages pushed right after the
            // connection opens already have a handler.
            this.tcpPassiveEngine.AddProcesser(processer);

            this.tcpPassiveEngine.Initialize(serverIP, serverPort);
            IMessage logon = contractHelper.CreateMessage<NullBodyContract>(userID, basicMessageTypeRoom.Logon, null);
            // CommitRequest returns the reply of LogonResponse type; its body is read as
            // ResLogonContract, the same type the server writes.
            IMessage reply = this.tcpPassiveEngine.CommitRequest(logon, basicMessageTypeRoom.LogonResponse);
            return contractHelper.ParseBody<ResLogonContract>(reply);
        }

        public void Close()
        {
            this.tcpPassiveEngine.Close();
        }
    }
}
