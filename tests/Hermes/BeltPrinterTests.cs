using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Bluetooth;
using Xunit;

namespace Tests.Hermes
{
    public class BeltPrinterTests : Hermes
    {
        public BeltPrinterTests() : base(7302, 25302, "--beltprinter")
        {
        }

        [Fact]
        public void JobsAndMacrosReachThePrinterAndThePrintOutResultComesBack()
        {
            IBeltPrinter printer = null;
            // The printer is the first Bluetooth service found once discovery calls back; the wait
            // below polls until the callback has set it.
            OnSol(() => hermes.Bluetooth.GetBTServices(() => printer = (IBeltPrinter)hermes.Bluetooth.BTServices[0]));
            Assert.True(StandIn.WaitFor(() => printer != null, 10));

            List<BeltPrinterJobResultCode> results = new List<BeltPrinterJobResultCode>();
            IBeltPrinterJob job = null;
            OnSol(() =>
            {
                IBeltPrinterMacro macro = printer.CreateBeltPrinterMacro();
                macro.Commands.PrintText("Thank you");
                macro.Commands.PrintOutJob();
                // Macro 7 is written before the job that runs it, so it is queued first.
                macro.Write(7);
                job = printer.CreateBeltPrinterJob();
                job.Completed += (s, e) => { lock (results) results.Add(e.ErrorCode); };
                job.Commands.PrintText("Table 4");
                job.Commands.PaperFeed(20);
                job.Commands.PrintText("2 Coffee");
                job.Commands.PrintOutJob();
                // The second test shows that PrintText adds no line break, so the "\n" after
                // "Table 4" comes from the paper feed. The macro's "Thank you" prints after the
                // job's text.
                job.Commands.RunMacro(7);
            });
            // Two results are expected: one for the job's own print-out and one for the print-out
            // inside macro 7.
            Assert.True(StandIn.WaitFor(() => { lock (results) return results.Count == 2; }, 10));
            Assert.Equal(new[] { BeltPrinterJobResultCode.OKAY, BeltPrinterJobResultCode.OKAY }, results.ToArray());
            Assert.Equal("Table 4\n2 Coffee\f\nThank you\f\n", System.IO.File.ReadAllText(sol.File("printout.txt")));
            Assert.Contains("129 0 060700", Record());
            OnSol(job.Close);
        }

        [Fact]
        public void ATextTooLongForOnePacketIsRefusedAndTheRestOfTheJobPrints()
        {
            IBeltPrinter printer = null;
            OnSol(() => hermes.Bluetooth.GetBTServices(() => printer = (IBeltPrinter)hermes.Bluetooth.BTServices[0]));
            Assert.True(StandIn.WaitFor(() => printer != null, 10));

            List<BeltPrinterJobResultCode> results = new List<BeltPrinterJobResultCode>();
            // 228 characters: opcode, length byte and text fill the 230 bytes of one packet exactly
            string longest = new string('x', 228);
            OnSol(() =>
            {
                IBeltPrinterJob job = printer.CreateBeltPrinterJob();
                job.Completed += (s, e) => { lock (results) results.Add(e.ErrorCode); };
                // 240 characters exceed one packet, so PrintText throws at once and the rest of
                // the job still prints.
                Assert.Throws<System.ArgumentException>(() => job.Commands.PrintText(new string('y', 240)));
                job.Commands.PrintText(longest);
                job.Commands.PrintText("Table 4");
                job.Commands.PrintOutJob();
            });
            Assert.True(StandIn.WaitFor(() => { lock (results) return results.Count == 1; }, 10));
            Assert.Equal(BeltPrinterJobResultCode.OKAY, results[0]);
            Assert.Equal(longest + "Table 4\f\n", System.IO.File.ReadAllText(sol.File("printout.txt")));
        }
    }
}
