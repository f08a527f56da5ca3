/*
 * A do-nothing message dispatcher: every setter discards its value and dispatching yields no
 * reply.
 */
namespace App.Messaging {
    using ESFramework.Core;
    using ESBasic.Loggers;
    
    
    internal class NullMessageDispatcher : IMessageDispatcher {
        
        public IAgileLogger EsfLogger {
            set {
            }
        }
        
        public IMessagePipe MessagePipe {
            get {
                // Each read builds a new pipe, so values set earlier are never returned.
                return new MessagePipe();
            }
            set {
            }
        }
        
        public INakeDispatcher NakeDispatcher {
            set {
            }
        }
        
        public IMessage DispatchMessage(IMessage message) {
            // Callers must handle null here.
            return null;
        }
    }
}
