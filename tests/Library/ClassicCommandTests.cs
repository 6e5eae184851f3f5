/*
 * Each test starts one handheld on the network that `net.Connect` brings up and queues commands on
 * the device's `Commands` builder. `Sent` then transmits them and returns the hex data of the one
 * telegram the network recorded, which the test compares with the expected bytes. Answers from the
 * handheld are caught by the handler that `Handheld` adds and are read in arrival order through
 * `Answer`. That count runs across the whole test, so a test asks for answers 1, 2, 3 and so on in
 * turn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using EldaTor;
using GALVONIA.WelraNor.Devices.Classic;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.OMCmdSequences.Classic.Files;
using GALVONIA.WelraNor.OMCmdSequences.Classic.List;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Utils;
using Tests.Radio;
using Xunit;

namespace Tests.Library
{
    /// <summary>
    /// The classic command sets of handhelds that the device repository created from the radio-network
    /// stand-in's power-on, through their Commands, as DordaDex's EldaTor facade joins them.
    /// </summary>
    public class ClassicCommandTests : IDisposable
    {
        /// <summary>
        /// This differs from the link paths of `NetworkTests` and `FirmwareTests`, so their
        /// networks are not linked at the same port.
        /// </summary>
        private readonly NetworkTests net = new NetworkTests { Link = "/dev/ttyS56" };
        private readonly EldaTor.EldaTor lib = LibManager.getEldaTorInstance();
        /// <summary>
        /// Filled on the thread that raises `ReceivedTelegram` and read by the test, so every
        /// access is under a lock.
        /// </summary>
        private readonly List<ITelegramType0> answers = new List<ITelegramType0>();

        public void Dispose()
        {
            net.Dispose();
        }

        /// <summary>Starts the stand-in with one handheld, waits for its home screen and returns its device.</summary>
        private IClassicDevice Handheld(string device, int serial)
        {
            // Record lines exist only after the handheld's home screen arrived, so the device
            // lookup below runs after that point.
            net.Connect("--device " + device);
            Assert.True(StandIn.WaitFor(() => net.Record(serial).Length > 0, 20), "no home screen");
            IClassicDevice handheld = (IClassicDevice)lib.device4serial(serial).IDevice;
            handheld.ReceivedTelegram += (s, e) =>
            {
                ITelegramType0 t = (ITelegramType0)e.Telegram;
                // Other instructions are not kept, so `Answer`'s numbering counts only data
                // answers.
                if (t.Instruction == Type0_Instruction.DATA_INSTR || t.Instruction == Type0_Instruction.TAG_DATA_INSTR)
                    lock (answers) answers.Add(t);
            };
            return handheld;
        }

        /// <summary>Sends what is queued and returns the data of the screen telegram the stand-in recorded for it.</summary>
        private string Sent(IClassicDevice handheld, int serial)
        {
            // The first line added after this count is the telegram this transmit produced, and
            // any later lines are ignored. A record line reads "number instruction data[ tag]", so
            // field 2 is the data: "1 10 1b28..." gives "1b28...".
            int before = net.Record(serial).Length;
            Assert.True(handheld.Transmit());
            Assert.True(StandIn.WaitFor(() => net.Record(serial).Length > before, 10));
            return net.Record(serial)[before].Split(' ')[2];
        }

        private byte[] Answer(int count)
        {
            // `count` is 1-based and cumulative: `Answer(3)` waits for three kept answers and
            // returns `answers[2]`.
            Assert.True(StandIn.WaitFor(() => { lock (answers) return answers.Count >= count; }, 10), "no answer");
            lock (answers)
                return answers[count - 1].TelegramData;
        }

        private static string Hex(params byte[] data)
        {
            // `BitConverter` gives "9A-09"; dropping dashes and lowering gives "9a09", the form
            // the record uses.
            return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
        }

        [Fact]
        public void FileCommandsWriteReadListAndDeleteTheHandheldsFiles()
        {
            DonDevice don = (DonDevice)Handheld("DON:10001:3.1", 10001);
            byte[] text = Encoding.ASCII.GetBytes("hello world");
            // `Open`, `Write`, `WriteAbsolute` and `Status` are only queued; they leave in one
            // telegram at `Sent`, in call order.
            don.Commands.File.Open("DATA", FileExtension.DYNAMIC_USER, true);
            don.Commands.File.Write(text, 0, 5);
            don.Commands.File.WriteAbsolute(5, text, 5, 6);
            don.Commands.File.Status();
            Assert.Equal("1b9a0444415441ff01" + "1b9a0505" + Hex(text.Take(5).ToArray()) + "1b9a070500000006" + Hex(text.Skip(5).ToArray()) + "1b9a09", Sent(don, 10001));
            Assert.Equal(Hex(0x9A, 9) + Hex(Encoding.ASCII.GetBytes("DATA")) + "0b000b00", Hex(Answer(1)));

            // "hello world" has "world" at index 6, which is what the answer to `ReadAbsolute(6,
            // 5)` carries.
            don.Commands.File.ReadAbsolute(6, 5);
            don.Commands.File.Read(3);
            don.Commands.File.Dir();
            Assert.Equal("1b9a080600000005" + "1b9a0603" + "1b9a03", Sent(don, 10001));
            Assert.Equal("9a0806000000" + "05" + Hex(Encoding.ASCII.GetBytes("world")), Hex(Answer(2)));
            Assert.Equal("9a06" + "00", Hex(Answer(3)));
            Assert.Equal("9a0301" + Hex(Encoding.ASCII.GetBytes("DATA")) + "0b00", Hex(Answer(4)));

            don.Commands.File.ExecuteSequenceBlock(new ushort[] { 0x0102 });
            don.Commands.File.ExecuteSequenceBlock("DATA", 0xFF, new byte[] { 7 });
            ICommandList block = ProtocolFactory.CreateCommandList();
            block.Add(ProtocolFactory.CreateCommand(new byte[] { 0x1B, 0x43 }));
            don.Commands.File.SaveSequenceBlock(3, true, new[] { (ISequenceBlock)block });
            don.Commands.File.Delete("DATA", FileExtension.DYNAMIC_USER);
            don.Commands.File.Dir();
            // The spaces only group the commands for reading and are removed before comparing.
            Assert.Equal("1b b9 21 0201 1b b9 81 44415441 ff 07 1b b8 03 01 02 1b43 1b9a02 44415441 ff 1b9a03".Replace(" ", ""), Sent(don, 10001));
            // Unlike `Answer(4)`'s listing, the directory answer after `Delete` carries no name.
            Assert.Equal("9a0300", Hex(Answer(5)));
        }

        [Fact]
        public void ListsDrawingKeyLinksAndMacrosAreSentAsTheBuildersDefine()
        {
            DonDevice don = (DonDevice)Handheld("DON:10001:3.1", 10001);
            IOMList list = don.Commands.List.CreateList(true, "MENU", "Drinks", Encoding.ASCII);
            don.Commands.List.ShowList(list, true);
            list.AddTextEntry("Beer");
            list.AddMacroLinkEntry("Wine", 5);
            // extended list format (DON 2.2 or newer): open BC, list type A1, header entry; entries; terminator; show list
            string sent = Sent(don, 10001);
            // Only the start and end are checked; the bytes between them are not compared.
            Assert.StartsWith("1bbc" + Hex(Encoding.ASCII.GetBytes("MENU")) + "1ba1", sent);
            Assert.EndsWith(Hex(Encoding.ASCII.GetBytes("Drinks")) + "0d" + Hex(Encoding.ASCII.GetBytes("Beer")) + "0d"
                + Hex(Encoding.ASCII.GetBytes("Wine")) + "0302050d" + "1b86" + "1b87" + Hex(Encoding.ASCII.GetBytes("MENU")) + "01", sent);

            don.Commands.Drawing.DrawRoundedRectangle(10, 20, 300, 40, 5);
            don.Commands.Drawing.DrawEllipse(1, 2, 3, 4, GALVONIA.WelraNor.OMCmdSequences.Classic.Drawing.ShapeFrameColor.WHITE, GALVONIA.WelraNor.OMCmdSequences.Classic.Drawing.ShapeFillColor.BLACK);
            don.Commands.Drawing.DrawLine(true, new Point(1, 2), new Point(3, 4));
            don.Commands.Drawing.PixelSet(300, 5);
            don.Commands.Drawing.PixelReset(7, 8);
            don.Commands.Drawing.PolygonRelative(false, new[] { new Point(-1, 2) });
            // Coordinates go out low byte first: 300 is 0x012C, so it appears as 2c01, and 10, 20
            // and 40 appear as 0a00, 1400 and 2800.
            Assert.Equal(("1b9c0100 0a00 1400 0500 2c01 2800 0001 1b9c0102 0100 0200 0000 0300 0400 0100"
                + " 1b58 01 01020304 ff 1b6d 2c01 0500 1b4d 0708 1b59 00 ff02 ff").Replace(" ", ""), Sent(don, 10001));

            don.Commands.KeyLink(0x31, true, 5);
            don.Commands.AutoExecMacro(5);
            don.Commands.RunMacro(5);
            Assert.Equal("1b8f310305" + "1bb40005" + "1b6c05", Sent(don, 10001));
            don.Commands.MacroNumber(5);
            don.Commands.ClearScreen();
            // `Sent` is not used here because this transmit names its own instruction. The line is
            // matched by its ending because its leading number is not fixed.
            Assert.True(don.Transmit(Type0_Instruction.MACRO_DEFINE));
            Assert.True(StandIn.WaitFor(() => net.Record(10001).Any(l => l.EndsWith(" 2c 05021b43")), 10));
        }

        [Fact]
        public void BeltPrinterTextsInAMultiByteEncodingAreSentWhole()
        {
            MaxDevice max = (MaxDevice)Handheld("MAX:10002", 10002);
            byte[] text = Encoding.UTF8.GetBytes("Grüße");
            max.Commands.BeltPrinter.PrintOutJob("Grüße", "OK", Encoding.UTF8);
            // The bytes come from `UTF8.GetBytes`, so "Grüße" contributes 7 bytes, not 5
            // characters, to both commands.
            max.Commands.BeltPrinter.PrintText("Grüße", Encoding.UTF8);
            Assert.Equal("1baf020b" + Hex(text) + "00" + "4f4b00" + "1baf0307" + Hex(text), Sent(max, 10002));
        }

        [Fact]
        public void AnswersStillArriveAfterASubscriberThrewOnce()
        {
            DonDevice don = (DonDevice)Handheld("DON:10001:3.1", 10001);
            bool thrown = false;
            // `Handheld`'s handler was added before this one, so it keeps the first answer before
            // this handler throws.
            don.ReceivedTelegram += (s, e) =>
            {
                if (!thrown)
                {
                    thrown = true;
                    throw new InvalidOperationException("subscriber fails once");
                }
            };
            don.Commands.File.Open("DATA", FileExtension.DYNAMIC_USER, true);
            don.Commands.File.Status();
            Sent(don, 10001);
            Answer(1);
            don.Commands.File.Dir();
            Sent(don, 10001);
            // A second answer still arriving shows that the earlier throw did not stop later
            // telegrams from reaching the handlers.
            Assert.Equal("9a0301" + Hex(Encoding.ASCII.GetBytes("DATA")) + "0000", Hex(Answer(2)));
        }

        [Fact]
        public void CardCommandsReadTheUidAndTheLegicCashAndDataOfTheCardOnTheReader()
        {
            MaxDevice max = (MaxDevice)Handheld("MAX:10002", 10002);
            // `IsoTxp` and `Legic` are reached through the concrete `CommandBuilder` type.
            CommandBuilder commands = (CommandBuilder)max.Commands;
            net.Control("card 10002 04a1b2c3 00112233445566");
            // Waiting until the network logged the card command ensures the reads below meet the
            // card on the reader.
            Assert.True(StandIn.WaitFor(() => File.ReadAllText(net.network.File("radio.log")).Contains("command card"), 5));
            commands.IsoTxp.ReadUIDs(30);
            commands.Legic.ReadUIDs(10, true, false);
            // Both UID reads are queued into one telegram, and each answers with the UID handed to
            // the card command.
            Assert.Equal("1bb701019e" + "1bb602014a", Sent(max, 10002));
            Assert.Equal("b701" + "04" + "04a1b2c3", Hex(Answer(1)));
            Assert.Equal("b602" + "04" + "04a1b2c3", Hex(Answer(2)));

            // The UID is passed as spaced hex text; the sent bytes show it as 04a1b2c3.
            commands.Legic.RevaluateCash("04 a1 b2 c3", 1, 0x000200);
            commands.Legic.DevaluateCash("04 a1 b2 c3", 1, 0x000050);
            commands.Legic.ReadCash(1);
            commands.Legic.ReadData(2, 3, 1, 0);
            string sent = Sent(max, 10002);
            Assert.StartsWith("1bb605" + "12" + "0007f1000200000200" + "04" + "04a1b2c3", sent);
            Assert.Equal("b605" + "000200", Hex(Answer(3)));
            // Revaluing 0x200 and then devaluing 0x50 leaves 0x1B0, which both the devaluation
            // answer and `ReadCash` report.
            Assert.Equal("b605" + "0001b0", Hex(Answer(4)));
            Assert.Equal("b604" + "0001b0", Hex(Answer(5)));
            // 223344 is the three bytes from index 2 of the card data 00112233445566 given to the
            // card command.
            Assert.Equal("b603" + "223344", Hex(Answer(6)));
        }
    }
}
