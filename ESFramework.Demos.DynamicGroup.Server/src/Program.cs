/*
 * Starts the demo server. It builds a RapidServerEngine on port 4530 with the dynamic group
 * manager and the custom-message handler, links both to the engine's user manager and customize
 * controller, and runs the engine's monitor form until it closes.
 */
using System;
using System.Windows.Forms;

namespace ESFramework.Demos.DynamicGroup.Server
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                ESPlus.GlobalUtil.SetAuthorizedUser("FreeUser", "");                
                ESPlus.Rapid.RapidServerEngine engine = new ESPlus.Rapid.RapidServerEngine();
                engine.UseAsP2PServer = false;
                DynamicGroupManager groupManager = new DynamicGroupManager();
                CustomizeHandler customizeHandler = new CustomizeHandler();
                engine.GroupManager = groupManager;
                // The handler is registered here, but it gets its manager and controller only at
                // the later Initialize call.
                engine.Initialize(4530, customizeHandler);
                engine.GroupController.GroupNotifyEnabled = true;
                ESPlus.Widgets.MainServerForm form = new ESPlus.Widgets.MainServerForm(engine);
                form.Text = "ESFramework 4.0 Dynamic Group Demo Server";
                // AutoLogoff sets what happens when an already online user ID logs on again.
                engine.UserManager.RelogonMode = ESFramework.Server.UserManagement.RelogonMode.AutoLogoff;
                groupManager.Initialize(engine.UserManager);
                customizeHandler.Initialize(groupManager, engine.CustomizeController);
                Application.Run(form);
            }
            catch (Exception ee)
            {
                // Any startup failure is shown in a message box, and Main then returns.
                MessageBox.Show(ee.Message);
            }
        }
    }
}
