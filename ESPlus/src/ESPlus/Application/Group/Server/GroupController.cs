/*
 * Server-side presence notices for groups. The constructor hooks the user manager's connect and
 * disconnect events, so notices can start as soon as the controller exists; each event sends one
 * header-only message to every groupmate, sourced from the user whose state changed.
 * GroupNotifyEnabled is read at each event and can be switched at any time.
 */
using ESFramework.Server;
using ESFramework.Server.UserManagement;
using ESPlus.Core;

namespace ESPlus.Application.Group.Server
{
    /// <summary>
    /// Tells a user's online groupmates, when notification is enabled, that the user has
    /// connected or disconnected.
    /// </summary>
    public class GroupController : IGroupController
    {
        private IGroupManager groupManager;
        private IRegularSender sender;
        private IPlusContractHelper contractHelper;
        private GroupMessageTypeRoom groupMessageTypeRoom;

        private bool groupNotifyEnabled = false;
        public bool GroupNotifyEnabled
        {
            get { return groupNotifyEnabled; }
            set { groupNotifyEnabled = value; }
        }

        public GroupController(IUserManager userManager, IGroupManager _groupManager, IRegularSender _sender, IPlusContractHelper helper, GroupMessageTypeRoom room)
        {
            this.groupManager = _groupManager;
            this.sender = _sender;
            this.contractHelper = helper;
            this.groupMessageTypeRoom = room;
            // The disconnect type is ignored; every kind of disconnect sends GroupmateOffline.
            userManager.SomeOneConnected += (user) => this.Notify(user.UserID, this.groupMessageTypeRoom.GroupmateOnline);
            userManager.SomeOneDisconnected += (user, type) => this.Notify(user.UserID, this.groupMessageTypeRoom.GroupmateOffline);
        }

        private void Notify(string userID, int messageType)
        {
            // With no group manager there is nothing to look up, so notices are skipped even when
            // enabled.
            if (!this.groupNotifyEnabled || this.groupManager == null)
            {
                return;
            }
            foreach (string groupmate in this.groupManager.GetGroupmates(userID))
            {
                // The user itself is skipped if GetGroupmates lists it.
                if (groupmate != userID)
                {
                    this.sender.SendMessage(this.contractHelper.CreateMessage<NullBodyContract>(userID, messageType, null, groupmate), groupmate);
                }
            }
        }
    }
}
