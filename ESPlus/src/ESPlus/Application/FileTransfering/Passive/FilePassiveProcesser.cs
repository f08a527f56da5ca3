/*
 * Adapts the inherited FileProcesser to the framework's message-processor interface:
 * ProcessMessage hands each incoming message to Process and returns its result unchanged.
 */
using ESFramework.Core;
using ESPlus.Core;
using ESFramework;
using ESFramework.Passive;
using ESPlus.Application.FileTransfering.Common;


namespace ESPlus.Application.FileTransfering.Passive
{
    public class FilePassiveProcesser : FileProcesser, IMessageProcesser
    {
        public FilePassiveProcesser()
            : base()
        {
        }

        #region IMessageProcesser 成员


        public IMessage ProcessMessage(IMessage message)
        {
            return this.Process(message);
        }

        #endregion
    }



}
