/*
 * Keeps one outgoing TCP passive engine per remote user, keyed by userID, each cloned from the
 * local engine's settings and pointed at that user's P2P address. ConnectUser tries only the
 * private address when both sides report the same public IP; otherwise it tries the public address
 * first and falls back to the private one. Open registers an engine only when it initializes
 * without throwing, then raises EngineStarted. An interruption on any engine starts a scan that
 * disposes and removes every disconnected engine and raises ConnectionInterrupted for each
 * affected user. Initialize must run before ConnectUser because Open copies from the local engine.
 */
using System;
using System.Collections.Generic;
using System.Net;
using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using ESBasic.ObjectManagement.Managers;
using ESFramework;
using ESFramework.Core;
using ESFramework.Engine;
using ESFramework.Engine.Tcp.Passive;
using ESPlus.Application.P2PSession;

namespace PassiveEngines
{
    class PassiveEngineManager
    {
        string localPublicIP;
        ITcpPassiveEngine localEngine;
        /// <summary>
        /// An entry exists only for an engine that opened without throwing, so
        /// Contains(userID) means a live attempt succeeded.
        /// </summary>
        ObjectManager<string, ITcpPassiveEngine> engineTable;//userID-engine
        IAgileLogger logger;

        public event CbGeneric<string, IPEndPoint> EngineStarted;//userID-Remote EndPoint
        public event CbGeneric<string> ConnectionInterrupted;//userID

        /// <summary>
        /// The constructor subscribes private no-op handlers, so both events are never null where
        /// this class raises them without checks.
        /// </summary>
        public PassiveEngineManager()
        {
            this.engineTable = new ObjectManager<string, ITcpPassiveEngine>();

            this.EngineStarted += OutConnectionCreated;
            this.ConnectionInterrupted += OutConnectionInterrupted;
        }

        public void Initialize(string localPublicIP, ITcpPassiveEngine localEngine, IAgileLogger logger)
        {
            this.localPublicIP = localPublicIP;
            this.localEngine = localEngine;            
            this.logger = logger;            
        }

        public void Close()
        {
            this.CloseAll();
        }

        public void ConnectUser(UserAddressInfo userInfo)
        {         
            // A user who already has an engine is skipped, so duplicate calls open nothing new.
            if (this.engineTable.Contains(userInfo.UserID))
            {
                return;
            }

            if (userInfo.P2PAddress.PublicIP == this.localPublicIP)
            {
                this.Open(userInfo.UserID, new AgileIPE(userInfo.P2PAddress.PrivateIP, userInfo.P2PAddress.PrivateTcpPort));
                return;
            }

            this.Open(userInfo.UserID, new AgileIPE(userInfo.P2PAddress.PublicIP, userInfo.P2PAddress.PublicTcpPort));
            // Open adds to the table only on success, so this check tells whether the public
            // address worked before the private address is tried.
            if (!this.engineTable.Contains(userInfo.UserID))
            {
                this.Open(userInfo.UserID, new AgileIPE(userInfo.P2PAddress.PrivateIP, userInfo.P2PAddress.PrivateTcpPort));
            }
        }

        private void Open(string userID, AgileIPE remoteEndPoint)
        {            
            ITcpPassiveEngine engine = NetworkEngineFactory.CreateTcpPassiveEngine(localEngine.ContractFormatStyle);
            try
            {
                // After copying every property from the local engine, the local binding is
                // cleared, the server endpoint is set to the remote user, and AutoReconnect is
                // turned off so a dropped link surfaces through ConnectionInterrupted.
                ReflectionHelper.CopyProperty(this.localEngine, engine);
                engine.IPAddress = null;
                engine.Port = 0;
                engine.ServerIPEndPoint = remoteEndPoint;
                engine.AutoReconnect = false;

                engine.Initialize();

                // The handler is attached only after Initialize succeeds, so an engine that fails
                // and is disposed carries no subscription.
                engine.ConnectionInterrupted += this.Engine_ConnectionInterrupted;

                // The engine is added before EngineStarted is raised, so handlers of that event
                // already see HasEngine return true for the user.
                this.engineTable.Add(userID, engine);

                this.EngineStarted(userID, engine.ServerIPEndPoint.IPEndPoint);//这一步直接触发的
            }
            catch(Exception ee)
            {
                // Exceptions are swallowed here. The entry is removed in case Add succeeded and
                // the event threw, and the engine is disposed, so a failure shows only as the user
                // being absent from the table.
                this.engineTable.Remove(userID);
                engine.Dispose();                
            }            
        }

        /// <summary>
        /// The event carries no sender, so every registered engine is checked for a lost
        /// connection.
        /// </summary>
        private void Engine_ConnectionInterrupted()
        {
            try
            {
                List<string> idList = new List<string>();
                foreach (string userID in this.engineTable.GetKeyList())
                {
                    ITcpPassiveEngine engine = this.engineTable.Get(userID);
                    if (engine != null)
                    {
                        if (!engine.Connected)
                        {
                            idList.Add(userID);
                            engine.ConnectionInterrupted -= this.Engine_ConnectionInterrupted;
                            engine.Dispose();
                        }
                    }
                }

                // Removal and notification happen after the scan, so the table is not changed
                // while its keys are being walked, and handlers run after all dead entries are
                // gone.
                foreach (string id in idList)
                {
                    this.engineTable.Remove(id);
                }

                foreach (string id in idList)
                {
                    this.ConnectionInterrupted(id);
                }
            }
            catch (Exception ee)
            {
                this.logger.Log(ee, StringDecoder.DecodeBase64Utf16("TwBNAEMAUwAuAEMAbwBtAG0AdQBuAGkAYwBhAHQAaQBvAG4ALgBQAGwAdQBzAC4AQQBwAHAAbABpAGMAYQB0AGkAbwBuAC4AUAAyAFAAUwBlAHMAcwBpAG8AbgAuAFAAYQBzAHMAaQB2AGUALgBUAGMAcAAuAE8AdQB0AEMAbwBuAG4AZQBjAHQAaQBvAG4ATQBhAG4AYQBnAGUAcgAuAG4AZQB3AEUAbgBnAGkAbgBlAF8AQwBvAG4AbgBlAGMAdABpAG8AbgBJAG4AdABlAHIAcgB1AHAAdABlAGQA"), ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// An unknown user is ignored. A known user's engine is disposed and ConnectionInterrupted
        /// is raised even though the caller asked for the removal.
        /// </summary>
        public void RemoveUser(string userID)
        {            
           ITcpPassiveEngine engine = this.engineTable.Get(userID);
           if (engine != null)
           {
               engine.Dispose();               
               this.engineTable.Remove(userID);
               this.ConnectionInterrupted(userID);
           }
        }

        /// <summary>
        /// Disposes every engine without unsubscribing handlers and without raising
        /// ConnectionInterrupted.
        /// </summary>
        public void CloseAll()
        {
            foreach (ITcpPassiveEngine engine in this.engineTable.GetAll())
            {
                engine.Dispose();
            }
            this.engineTable.Clear();
        }

        public void Reset()
        {
            
        }

        public bool HasEngine(string userID)
        {
            return this.engineTable.Contains(userID);
        }

        /// <summary>
        /// The message is silently dropped when the user has no engine.
        /// </summary>
        public void SendMessage(string userID, IMessage message, bool needFeedback, ActionTypeOnChannelIsBusy actionTypeOnChannelIsBusy)
        {
            ITcpPassiveEngine engine = this.engineTable.Get(userID);
            if (engine != null)
            {
                engine.CommitMessageToServer(message, needFeedback, actionTypeOnChannelIsBusy);
            }
        }

        /// <summary>
        /// Returns null when the user has no engine; otherwise returns that engine's busy state.
        /// </summary>
        public bool? IsChannelBusy(string userID)//null:连接不存在
        {
            ITcpPassiveEngine engine = this.engineTable.Get(userID);
            if (engine == null)
            {
                return null;
            }
            else
            {
                return engine.ChannelIsBusy;
            }
        }

        private static void OutConnectionCreated(string userID, IPEndPoint remoteEP)
        {
            
        }

        private static void OutConnectionInterrupted(string userID)
        {
            
        }
    }
}
