// Stand-in for the ESFramework library: a small working replacement written from its callers.
using System.Collections.Generic;
using ESFramework.Core;

namespace ESFramework.Server
{
    public interface IRegularSender
    {
        void SendMessage(IMessage msg, string userID);
        void PostMessage(IMessage msg, IList<string> userIDList);
    }
}
