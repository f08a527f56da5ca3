/*
 * Fills a docked list box with user IDs when the engine's user manager reports a connection, and
 * takes them out on disconnection. Both handlers pass their change through ChangeList, so the list
 * box is changed on the form's own thread.
 */
using System.Windows.Forms;
using ESPlus.Rapid;

namespace ESPlus.Widgets
{
    /// <summary>
    /// The server's main window: the users online, kept current from the user manager's events.
    /// </summary>
    public class MainServerForm : Form
    {
        private ListBox listBox_onlineUsers = new ListBox();

        public MainServerForm(RapidServerEngine engine)
        {
            this.listBox_onlineUsers.Dock = DockStyle.Fill;
            this.Controls.Add(this.listBox_onlineUsers);
            this.Width = 400;
            this.Height = 300;
            engine.UserManager.SomeOneConnected += (user) => this.ChangeList(() => this.listBox_onlineUsers.Items.Add(user.UserID));
            engine.UserManager.SomeOneDisconnected += (user, type) => this.ChangeList(() => this.listBox_onlineUsers.Items.Remove(user.UserID));
        }

        private void ChangeList(MethodInvoker change)
        {
            if (this.InvokeRequired)
            {
                // Off the form's thread, BeginInvoke queues the change to run on it and returns
                // without waiting, so the thread that raised the event is not held up.
                this.BeginInvoke(change);
            }
            else
            {
                change();
            }
        }
    }
}
