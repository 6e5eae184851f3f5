using System.IO;
using System.Linq;
using KassePelrivexGalvonia;
using Xunit;

namespace Tests.Kasse
{
    /// <summary>Split, invoice correction, messages and the kitchen slip, opened by the till stand-in.</summary>
    public class TillScreenTests
    {
        /// <summary>A quantity keyed for a row moves that many once (the next touch moves one); the split part goes to another table.</summary>
        [Fact]
        public void TheSplitTableIsMovedToAnotherTable()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                // Key 29 from the order window opens the split dialog with macro 56.
                StartTests.Feed(form, "KEY 1001 29");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetDboxSplitten));
                Assert.Contains("runmacro(56)", form.axOman.Calls(1001));

                StartTests.Feed(form, "KEY 1001 111 MIDDLE_CLICK");
                StartTests.Feed(form, "INPUT 1001 2");
                StartTests.Feed(form, "KEY 1001 121");
                // Key 30 sends the split to the till, which journals it as SPLITTUM.
                StartTests.Feed(form, "KEY 1001 101");
                StartTests.Feed(form, "KEY 1001 30");
                Assert.True(BillTests.Journal(kassa, form, "split: SPLITTUM / 0001|0001"));
                // Macro 89 asks for the target table. Input 15 reaches the till in hundredths
                // padded to 16 digits, so 15 becomes 0000000000001500.
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("runmacro(89)")));
                StartTests.Feed(form, "INPUT 1001 15");

                Assert.True(BillTests.Journal(kassa, form, "splitto: 0000000000001500"));
                // One position is left on the table afterwards.
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetBonierfenster && OD.OMDaten.OMList.Count == 1));
                Assert.StartsWith("0001|+|0001|1001|", OD.OMDaten.OMList[0]);
            }
        }

        /// <summary>
        /// A cancelled table number goes back to the split; the split part gets a receipt of its own
        /// (the rest stays on the table), and the rest goes to the table of an order card.
        /// </summary>
        [Fact]
        public void TheSplitPartGetsAReceiptAndTheRestGoesToTheTableOfAnOrderCard()
        {
            // The order card reader is switched on for terminal 1001 only, through that terminal's
            // own section.
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa, "[OM1001]\nUseOrdercardReader=1\n"))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                StartTests.Feed(form, "KEY 1001 29");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetDboxSplitten));
                StartTests.Feed(form, "KEY 1001 30");
                // With the order card reader on, key 30 enables the card reader instead.
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("enablecardreader(7)")));
                // The list is cleared so that the runmacro(56) checked next can only come from the
                // cancel.
                form.axOman.Calls(1001).Clear();
                // An input with no value cancels: the till gets "C" and the terminal goes back to
                // the split.
                StartTests.Feed(form, "INPUT 1001");
                Assert.True(BillTests.Journal(kassa, form, "splitto: C"));
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("runmacro(56)")));

                StartTests.Feed(form, "KEY 1001 121");
                // Menu 73 after row 121 sends the split as SPLITTRE, the part that gets a receipt
                // of its own.
                StartTests.Feed(form, "MENU 1001 73");
                Assert.True(BillTests.Journal(kassa, form, "split: SPLITTRE / 0001|0001"));
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetRechnungsDruck));
                StartTests.Feed(form, "INPUT 1001 1");
                // After input 1 a Chip touch button is drawn, and key 10 then ends the receipt
                // print.
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("TouchButton(3, 9, 64, 0, \"\", \"Chip\")")));
                StartTests.Feed(form, "KEY 1001 10");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetBonierfenster && OD.OMDaten.OMList.Count == 1));
                Assert.StartsWith("0001|+|0001|1001|", OD.OMDaten.OMList[0]);
                // The receipt file lists the split Cola at 2.00.
                Assert.Contains("  1 Cola                   2.00", File.ReadAllText(kassa.File("OM/OM1.rec")));

                StartTests.Feed(form, "KEY 1001 29");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetDboxSplitten));
                StartTests.Feed(form, "KEY 1001 30");
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("enablecardreader(7)")));
                // The card number 1A is hexadecimal, so the till gets it as 26 after "T-OC".
                StartTests.Feed(form, "CARD 1001 OC 1A");
                Assert.True(BillTests.Journal(kassa, form, "splitto: T-OC|26"));
                // Once the rest has moved to the card's table, no positions are left here.
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetBonierfenster && OD.OMDaten.OMList.Count == 0));
            }
        }

        /// <summary>A colleague's table opens its split for takeover: continued, nothing moves; the positions taken over go to the table keyed.</summary>
        [Fact]
        public void PositionsOfAColleaguesTableAreTakenOver()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                // Key 28 leaves the order window for table entry, and key 24 goes from there back
                // to the login mask.
                StartTests.Feed(form, "KEY 1001 28");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetTischplan));
                StartTests.Feed(form, "KEY 1001 24");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetAnmeldung));
                // Logging in as staff 2 and keying table 12 opens the split with macro 77 instead
                // of order entry.
                StartTests.Feed(form, "INPUT 1001 2");
                StartTests.Feed(form, "INPUT 1001 12");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetDboxSplitten));
                Assert.Contains("runmacro(77)", form.axOman.Calls(1001));
                // continued without a takeover: back to table entry, the colleague's table stays his
                StartTests.Feed(form, "KEY 1001 28");
                Assert.True(BillTests.Journal(kassa, form, "split: C"));
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetTischplan));
                StartTests.Feed(form, "INPUT 1001 12");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetDboxSplitten));

                StartTests.Feed(form, "KEY 1001 121");
                StartTests.Feed(form, "KEY 1001 30");
                // Row 121 and key 30 take the position over, and the till journals UEBERNEHMEN.
                Assert.True(BillTests.Journal(kassa, form, "split: UEBERNEHMEN / 0001|0001"));
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("runmacro(89)")));
                StartTests.Feed(form, "INPUT 1001 14");

                // Target table 14 reaches the till as 1400 hundredths.
                Assert.True(BillTests.Journal(kassa, form, "splitto: 0000000000001400"));
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetBonierfenster && OD.OMDaten.OMList.Count == 1));
                Assert.StartsWith("0001|+|0001|1001|", OD.OMDaten.OMList[0]);
            }
        }

        /// <summary>The invoice correction lists the bills the till closed.</summary>
        [Fact]
        public void AnInvoiceIsPickedForCorrectionFromTheTablePlan()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                StartTests.Feed(form, "ON 1001");
                // Staff 1 logs in, and bills for tables 12 and 13 are each opened and closed with
                // key 10.
                StartTests.Feed(form, "INPUT 1001 1");
                BillTests.OpenBill(form, 12);
                StartTests.Feed(form, "KEY 1001 10");
                // The first bill's journal line is awaited before the second bill is opened.
                Assert.True(BillTests.Journal(kassa, form, "bill: BAR   |BA|1|0"));
                BillTests.OpenBill(form, 13);
                StartTests.Feed(form, "KEY 1001 10");
                Assert.True(BillTests.Until(form, () => form.Devices[1001].GetState() == form.Devices[1001].GetTischplan));
                // Key 21 on the table plan opens the REKO list of closed bills, which holds table
                // 13's bill at 4,00.
                StartTests.Feed(form, "KEY 1001 21");
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("ListfileShow(\"REKO\", 1, 0, 0)")));
                Assert.Contains(form.axOman.Calls(1001), c => c.Contains("T13 BAR4,00"));

                // Picking row 1 of the list sends AENDERN to the till.
                StartTests.Feed(form, "LIST 1001 REKO 1 0");

                Assert.True(BillTests.Journal(kassa, form, "reko: AENDERN|02"));
            }
        }

        [Fact]
        public void AMessageIsShownAndReadAnswered()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                // The MB entry of the ZIFFER menu shows the received message.
                StartTests.Feed(form, "MENU 1001 ZIFFER MB");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetMessageEmpfangen));
                Assert.Contains(form.axOman.Calls(1001), c => c.Contains("Gast wartet"));

                // Key 23 answers the message as read, and the till journals GELESEN.
                StartTests.Feed(form, "KEY 1001 23");

                Assert.True(BillTests.Journal(kassa, form, "message: GELESEN"));
            }
        }

        [Fact]
        public void AnOrderSlipIsPrintedOnTheKitchenPrinterStation()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                // Key 30 sends the order to the kitchen: the terminal shows "Bon an Kueche" and
                // the printer station's calls, recorded under 0, hold the slip.
                StartTests.Feed(form, "KEY 1001 30");

                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("omprint(\"Bon an Kueche\")")));
                // The doubled backslash makes the expected call text contain the escape as
                // written, not a line feed byte.
                Assert.Contains("printprinter(0, \"2 x Cola\\x0A\")", form.axOman.Calls(0));
                // The slip ends with one more printprinter call, checked as the station's last.
                Assert.Equal("printprinter(0, \"\\x1DVB\\x00\")", form.axOman.Calls(0).Last());
            }
        }

        /// <summary>Retrieval with a room number (its CHIP button switched on by a terminal option that is a field) and the product info, opened from the order window.</summary>
        [Fact]
        public void ARoomNumberIsKeyedForRetrievalAndTheProductInfoIsShown()
        {
            // Both options go into terminal 1001's own section; ShowButtonChipRetr is what draws
            // the CHIP button.
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa, "[OM1001]\nIsoCardReader=1\nShowButtonChipRetr=1\n"))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                StartTests.Feed(form, "KEY 1001 25");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetRetrZi));
                Assert.Contains("runmacro(82)", form.axOman.Calls(1001));
                Assert.Contains("TouchButton(3, 25, 64, 0, \"\", \"CHIP\")", form.axOman.Calls(1001));
                // Each digit is sent as its character code, so "101" becomes keys 49, 48 and 49;
                // key 17 then confirms.
                foreach (char c in "101") StartTests.Feed(form, "KEY 1001 " + (int)c);
                StartTests.Feed(form, "KEY 1001 17");
                Assert.True(BillTests.Journal(kassa, form, "retr: +101  "));
                // the room's guests, by name
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("ListfileShow(\"ZIMM\", 1, 0, 0)")));
                // Row 0 of the ZIMM list picks the room's first guest, who is journaled by name.
                StartTests.Feed(form, "LIST 1001 ZIMM 0 0");
                Assert.True(BillTests.Journal(kassa, form, "budisp:  Adler|A1"));

                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetBonierfenster));
                StartTests.Feed(form, "MENU 1001 ZIFFER INFO");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetProduktInfo));
                // The price is printed with a decimal comma, as the de-DE culture set by Start
                // gives it.
                Assert.Contains("printoem(\"2,00\")", form.axOman.Calls(1001));
                Assert.Contains("printoem(\"Getraenke\")", form.axOman.Calls(1001));
                StartTests.Feed(form, "KEY 1001 23");
                // Key 23 closes the product info, which the till journals as OK.
                Assert.True(BillTests.Journal(kassa, form, "info: OK"));
            }
        }

        /// <summary>A table number with hundredths, keyed at table entry and as the split's target, reaches the till as keyed.</summary>
        [Fact]
        public void ATableNumberWithHundredthsIsSentAsKeyed()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = form.Devices[1001];
                StartTests.Feed(form, "ON 1001");
                StartTests.Feed(form, "INPUT 1001 1");
                // 1,15 keyed with the decimal comma reaches the till as 115 hundredths,
                // zero-padded to 16 digits.
                StartTests.Feed(form, "INPUT 1001 1,15");
                Assert.True(BillTests.Journal(kassa, form, "table: 0000000000000115"));
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetBonierfenster));
                // The LIST on GETR books one article, so there is a position to split.
                StartTests.Feed(form, "LIST 1001 GETR 0 0 2");
                Assert.True(BillTests.Until(form, () => OD.OMDaten.OMList.Count == 1));
                StartTests.Feed(form, "KEY 1001 29");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetDboxSplitten));
                StartTests.Feed(form, "KEY 1001 121");
                StartTests.Feed(form, "KEY 1001 30");
                Assert.True(BillTests.Journal(kassa, form, "split: SPLITTUM / 0001|0001"));
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("runmacro(89)")));
                // 4,10 reaches the till as 0000000000000410, keeping the hundredths as keyed.
                StartTests.Feed(form, "INPUT 1001 4,10");

                Assert.True(BillTests.Journal(kassa, form, "splitto: 0000000000000410"));
            }
        }

        /// <summary>A Legic card whose number is past the range of an int, read at the retrieval, reaches the till.</summary>
        [Fact]
        public void ALegicCardReadAtTheRetrievalReachesTheTill()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa, "[OM1001]\nLegicCardReader=1\n"))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                StartTests.Feed(form, "KEY 1001 25");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetRetrZi));
                // 3000000000 is above int.MaxValue, which is 2147483647, and reaches the journal
                // unchanged after CHIP.
                StartTests.Feed(form, "CARD 1001 LEGIC 3000000000");

                Assert.True(BillTests.Journal(kassa, form, "retr: CHIP  |3000000000"));
            }
        }

        /// <summary>What the till's operator sends to a terminal: test data, the product groups again, an abort.</summary>
        [Fact]
        public void TheTillSendsTestDataTheProductGroupsAndAnAbort()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = form.Devices[1001];
                StartTests.Feed(form, "ON 1001");
                StartTests.Feed(form, "INPUT 1001 1");
                // The calls are cleared after login, so only calls caused by the till's requests
                // are checked.
                form.axOman.Calls(1001).Clear();

                // Each line of WS1/KASSE.txt is one request from the till for workstation 1, which
                // the INI maps to terminal 1001.
                File.WriteAllText(kassa.File("WS1/KASSE.txt"), "SendingTestData\nLoadWarengruppen\nAbortGalvonia\n");

                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("abortdevice()")));
                var calls = form.axOman.Calls(1001);
                Assert.Contains("printoem(\"Testdaten werden gesendet 1.\")", calls);
                // The WAGR list is opened only after the third test data message.
                Assert.True(calls.IndexOf("ListfileOpen(\"WAGR\")") > calls.IndexOf("printoem(\"Testdaten werden gesendet 3.\")"));
                Assert.Contains("ListfileOpen(\"SPEI\")", calls);
            }
        }
    }
}
