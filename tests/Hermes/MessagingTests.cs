using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALVONIA.WelraNor.Hermes.Maintenance;
using GALVONIA.WelraNor.Hermes.Messaging;
using Xunit;

namespace Tests.Hermes
{
    public class MessagingTests : Hermes
    {
        public MessagingTests() : base(7301, 25301)
        {
        }

        [Fact]
        public void MessagesSnippetsUidAndSetupReachTheSolAndItsAnswersComeBack()
        {
            string message = null;
            List<byte> uid = null;
            SetupExitModes? exit = null;
            // Handlers are attached before anything is sent, so no answer can arrive unseen.
            hermes.Messaging.ReceivedMessage += (s, e) => message = e.Message;
            hermes.Maintenance.UidReceived += (s, e) => uid = e.Uid.ToList();
            hermes.Maintenance.SetupExited += (s, e) => exit = e.ExitMode;
            byte[] newUid = Enumerable.Range(1, 12).Select(i => (byte)i).ToArray();
            // Before EnableMessaging has run, the control channel refuses a message.
            Assert.StartsWith("error", Control("message too early"));

            OnSol(() =>
            {
                hermes.Messaging.EnableMessaging();
                hermes.Maintenance.ShowSetup(SetupDialogId1.ExtendedSetup, SetupDialogId2.ExtendedSetupEthernetForm);
                hermes.Maintenance.SetUid(newUid);
                hermes.Maintenance.GetUid();
                hermes.Data.Download(new TextSnippets(new[] { "On my way", "Table 4 is free" }));
            });
            hermes.Messaging.SendMessage("Kitchen", "Table 4 ready");
            // In the record the message text comes before the recipient, the reverse of
            // SendMessage's argument order.
            Assert.True(StandIn.WaitFor(() => Record().Contains("15 3 d0" + Text("Table 4 ready") + Text("Kitchen")), 10));
            Assert.Contains("15 2 010203", Record());
            Assert.True(StandIn.WaitFor(() => uid != null, 10));
            Assert.Equal(newUid, uid);
            // The snippets file is a "V1.0" line followed by one line per snippet.
            Assert.Equal("V1.0\nOn my way\nTable 4 is free\n", System.IO.File.ReadAllText(sol.File("files/data/MessageTexts.txt")));

            Assert.StartsWith("ok", Control("message Coffee for table 2"));
            Assert.True(StandIn.WaitFor(() => message == "Coffee for table 2", 10));
            Assert.StartsWith("ok", Control("setup-exit 1"));
            Assert.True(StandIn.WaitFor(() => exit == SetupExitModes.Accepted, 10));
        }

        private static string Text(string text)
        {
            // Gives two lowercase hex digits of the length followed by the text in hex: "Kitchen"
            // starts with "07".
            return text.Length.ToString("x2") + Hex(text);
        }
    }
}
