/*
 * Main runs the whole session and hands a new Program to the engine as its ICustomizeHandler,
 * whose Handle methods receive what comes in. One serialized GroupContract names the group in the
 * create, join and quit requests. Chat text goes through BinaryFormatter instead, so
 * HandleBroadcast must decode it with the same formatter. Main returns 2 on too few arguments, 1
 * on a failed logon and 0 after a normal exit.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using ESFramework.Demos.DynamicGroup.Core;
using ESPlus.Application.Basic;
using ESPlus.Application.CustomizeInfo.Passive;
using ESPlus.Rapid;
using ESPlus.Serialization;

namespace ESFramework.Demos.DynamicGroup.Client
{
    /// <summary>
    /// A console client: logs on, creates and joins a group, broadcasts each line of its standard
    /// input into it as a TextChatContract, prints what it receives, and quits the group when its
    /// input ends.
    /// </summary>
    class Program : ICustomizeHandler
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: ESFramework.Demos.DynamicGroup.Client.exe userID groupID [serverIP] [serverPort]");
                return 2;
            }
            string userID = args[0];
            string groupID = args[1];
            string serverIP = args.Length > 2 ? args[2] : "127.0.0.1";
            // The port must parse as an int. Text such as "abc" makes int.Parse throw
            // FormatException before any connection is made.
            int serverPort = args.Length > 3 ? int.Parse(args[3]) : 4530;

            RapidPassiveEngine engine = new RapidPassiveEngine();
            ResLogonContract response = engine.Initialize(userID, serverIP, serverPort, new Program());
            if (response.LogonResult != LogonResult.Succeed)
            {
                Console.Error.WriteLine("Logon failed: " + response.FailureCause);
                return 1;
            }
            byte[] group = CompactPropertySerializer.Default.Serialize(new GroupContract(groupID));
            engine.CustomizeOutter.Send(GroupInformationTypes.CreateGroup, group);
            engine.CustomizeOutter.Query(GroupInformationTypes.JoinGroup, group);
            Console.WriteLine(userID + " joined " + groupID + ".");

            string line;
            // ReadLine returns null only when standard input ends, such as a closed pipe or
            // end-of-file from the keyboard, and that moves on to quitting the group.
            while ((line = Console.ReadLine()) != null)
            {
                // Each line gets a fresh stream, and ToArray copies only the bytes written, not
                // the stream's whole buffer.
                MemoryStream stream = new MemoryStream();
                new BinaryFormatter().Serialize(stream, new TextChatContract(line));
                // The group here is the raw command-line ID, not the serialized contract used for
                // membership requests.
                engine.CustomizeOutter.BroadcastInGroup(groupID, GroupInformationTypes.GroupChat, stream.ToArray());
            }
            // Acknowledged, so the server has handled the quit before the connection closes.
            engine.CustomizeOutter.SendCertainly(GroupInformationTypes.QuitGroup, group);
            engine.Close();
            return 0;
        }

        /// <summary>
        /// Join and quit notices carry a user ID as UTF-8 text, which is printed as is. Any other
        /// information type is ignored.
        /// </summary>
        public void HandleInformationFromServer(int informationType, byte[] info)
        {
            if (informationType == GroupInformationTypes.SomeoneJoinGroup)
            {
                Console.WriteLine(Encoding.UTF8.GetString(info) + " joined the group.");
            }
            else if (informationType == GroupInformationTypes.SomeoneQuitGroup)
            {
                Console.WriteLine(Encoding.UTF8.GetString(info) + " quit the group.");
            }
        }

        public void HandleBroadcast(string broadcasterID, string groupID, int informationType, byte[] info)
        {
            if (informationType == GroupInformationTypes.GroupChat)
            {
                // This throws if the bytes are not a BinaryFormatter-serialized TextChatContract,
                // so chat in the group must be encoded as Main does it.
                TextChatContract chat = (TextChatContract)new BinaryFormatter().Deserialize(new MemoryStream(info));
                Console.WriteLine(broadcasterID + ": " + chat.Text);
            }
        }

        /// <summary>
        /// Direct information and server broadcasts are dropped, and both query handlers answer
        /// null.
        /// </summary>
        public void HandleInformation(string sourceUserID, int informationType, byte[] info)
        {
        }

        public void HandleBroadcastFromServer(string groupID, int informationType, byte[] info)
        {
        }

        public byte[] HandleQueryFromServer(int informationType, byte[] info)
        {
            return null;
        }

        public byte[] HandleQuery(string sourceUserID, int informationType, byte[] info)
        {
            return null;
        }
    }
}
