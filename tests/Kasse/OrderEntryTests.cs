/*
 * Runs order-entry scenarios on a table opened by BillTests.OpenTable. It feeds MENU, KEY, LIST,
 * INPUT, FAX, CARD, OFF and ON lines for terminal 1001. It then checks the till journal, the
 * recorded axOman calls, the device state and OMDaten.OMList, whose rows are '|'-separated fields
 * with position, sign, quantity and article first. Some tests pass ini text that sets up OM1001
 * (course function, idle leave, fax article). One test reaches into a private clsBonierfenster
 * field to move its clock back.
 */
using System;
using System.IO;
using System.Linq;
using KassePelrivexGalvonia;
using Xunit;

namespace Tests.Kasse
{
    /// <summary>Order entry's functions on table 12 (two Cola), with the till stand-in answering.</summary>
    public class OrderEntryTests
    {
        static void Menu(frmOM form, params string[] keys)
        {
            // Each key goes out as its own MENU line, in the order given.
            foreach (string key in keys) StartTests.Feed(form, "MENU 1001 " + key);
        }

        [Fact]
        public void TheMenuCardBooksAnArticleAKeyedNumberOpensACardAndGoesBack()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                Menu(form, "11");
                // Menu key 11 books one of article 01001 as position 0001.
                Assert.True(BillTests.Journal(kassa, form, "order: BONIERUNG|0001|+|0001|01001|00000|    |0"));

                // The keys 3 * 1002 OK book quantity 3 of article 01002, which the journal shows
                // as |+|0003|01002| and which adds a third bill row.
                Menu(form, "ZIFFER 3", "ZIFFER *", "ZIFFER 1", "ZIFFER 0", "ZIFFER 0", "ZIFFER 2", "ZIFFER OK");

                Assert.True(BillTests.Journal(kassa, form, "|+|0003|01002|"));
                Assert.True(BillTests.Until(form, () => OD.OMDaten.OMList.Count == 3));

                Menu(form, "KARTE BEIL");
                // Checked without waiting: switching the card to BEIL shows its list before Feed
                // returns.
                Assert.Contains("ListfileShow(\"BEIL\", 1, 0, 0)", form.axOman.Calls(1001));
                Menu(form, "73");
                // Key 73 on the BEIL card journals ENDRE and takes the terminal back to the table
                // plan.
                Assert.True(BillTests.Journal(kassa, form, "order: ENDRE"));
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetTischplan));
            }
        }

        [Fact]
        public void ARowIsCountedUpAndDownCancelledAndPaged()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                StartTests.Feed(form, "KEY 1001 101");
                // Touch 101 counts the first row up to quantity 0003; ZIFFER - then counts it
                // down, journaled as UPDATETI with 0002.
                Assert.True(BillTests.Until(form, () => OD.OMDaten.OMList.Count > 0 && OD.OMDaten.OMList[0].StartsWith("0001|+|0003|")));
                Menu(form, "ZIFFER -");
                Assert.True(BillTests.Journal(kassa, form, "order: UPDATETI|+|0002|1001|0001|0001"));

                // The STORNO touch journals the cancellation, then the till asks a quantity
                // through macro 86. The answer 1 leaves the row at 0001.
                StartTests.Feed(form, "KEY 1001 111 STORNO");
                Assert.True(BillTests.Journal(kassa, form, "order: STORNO|0001|0001"));
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("runmacro(86)")));
                StartTests.Feed(form, "INPUT 1001 1");
                Assert.True(BillTests.Journal(kassa, form, "ask: OK|0001|"));
                Assert.True(BillTests.Until(form, () => OD.OMDaten.OMList.Count > 0 && OD.OMDaten.OMList[0].StartsWith("0001|+|0001|")));

                StartTests.Feed(form, "KEY 1001 26");
                // Page up is journaled with the position of the top row, here 0001.
                Assert.True(BillTests.Journal(kassa, form, "order: PGUP|0001"));

                // the price touch on a row opens the quantity pad: the row's quantity is set
                form.axOman.Calls(1001).Clear();
                StartTests.Feed(form, "KEY 1001 111 PREIS");
                Assert.Contains("runmacro(86)", form.axOman.Calls(1001));
                StartTests.Feed(form, "INPUT 1001 4");
                Assert.True(BillTests.Journal(kassa, form, "order: UPDATETI|+|0004|1001|0001"));
            }
        }

        /// <summary>Articles the till completes: a price, a text, a side-dish quantity, a sketch.</summary>
        [Fact]
        public void TheTillAsksPriceTextQuantityAndSketchOfAnArticle()
        {
            // The four SPEI and BEIL rows picked here each make the till ask for one thing: a
            // price (macro 87), a text (macro 71), a quantity (macro 87) or a sketch (macro 103).
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                StartTests.Feed(form, "LIST 1001 SPEI 1 0 1");
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("runmacro(87)")));
                // The input 12,50 is journaled in cents over seven digits: 0001250.
                StartTests.Feed(form, "INPUT 1001 12,50");
                Assert.True(BillTests.Journal(kassa, form, "ask: OK|0001250|"));

                StartTests.Feed(form, "LIST 1001 SPEI 2 0 1");
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("runmacro(71)")));
                StartTests.Feed(form, "KEY 1001 72");
                StartTests.Feed(form, "KEY 1001 65");
                // Keys 72 and 65, closed with key 17, are journaled as the text HA.
                StartTests.Feed(form, "KEY 1001 17");
                Assert.True(BillTests.Journal(kassa, form, "ask: OK|HA|"));

                // Clearing first keeps the earlier price prompt's runmacro(87) from satisfying the
                // next wait.
                form.axOman.Calls(1001).Clear();
                StartTests.Feed(form, "LIST 1001 BEIL 1 0 1");
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("runmacro(87)")));
                StartTests.Feed(form, "INPUT 1001 2");
                Assert.True(BillTests.Journal(kassa, form, "ask: OK|0002|"));

                StartTests.Feed(form, "LIST 1001 SPEI 3 0 1");
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("runmacro(103)")));
                // The 8 by 8 bitmap is written into the till's folder, and the FAX line hands over
                // its path before key 17 confirms.
                string image = kassa.File("fax.bmp");
                using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(8, 8)) bmp.Save(image);
                StartTests.Feed(form, "FAX 1001 " + image);
                StartTests.Feed(form, "KEY 1001 17");

                Assert.True(BillTests.Until(form, () => OD.OMDaten.OMList.Count == 5));
                // Field 4 of bill rows 2 to 4 holds the texts HA, Reis and the sketch article. Row
                // 1 carries the Salat price 0001250, and row 3 the side-dish quantity 0002.
                Assert.Equal(new[] { "HA", "Reis", "Nach Skizze (Skizze)" }, OD.OMDaten.OMList.GetRange(2, 3).ConvertAll(l => l.Split('|')[4]));
                Assert.StartsWith("0002|+|0001|2002|Salat|0001250|", OD.OMDaten.OMList[1]);
                Assert.StartsWith("0004|+|0002|3002|", OD.OMDaten.OMList[3]);
            }
        }

        [Fact]
        public void ASideDishPickedForTheMainCourseIsBookedWithIt()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                StartTests.Feed(form, "LIST 1001 SPEI 0 0 1");
                // The SPEI row 0 article opens the DBBE side-dish list instead of booking at once.
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("ListfileShow(\"DBBE\", 1, 0, 0)")));

                StartTests.Feed(form, "LIST 1001 DBBE 0 0 2");

                Assert.True(BillTests.Journal(kassa, form, "sides: OK"));
                Assert.True(BillTests.Journal(kassa, form, "|0002|3001|0002|"));
                // The picked side dish arrives as the third bill row, Pommes.
                Assert.True(BillTests.Until(form, () => OD.OMDaten.OMList.Count == 3 && OD.OMDaten.OMList[2].Contains("|Pommes|")));
            }
        }

        [Fact]
        public void ACourseIsPickedAndBooked()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa, "[OM1001]\nIsGangFunktion=1\n"))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                // a touch below the one row selects none: the course screen opens all the same
                StartTests.Feed(form, "KEY 1001 105");
                Menu(form, "ZIFFER GANG");
                // The switch to the course state happens before Feed returns, so it is asserted
                // without waiting.
                Assert.Same(OD.GetGang, OD.GetState());
                Assert.Contains("printoem(\"Hauptgang\")", form.axOman.Calls(1001));

                StartTests.Feed(form, "KEY 1001 102");
                // Touch 102 and key 25 book a course, journaled with 09902, and the terminal
                // returns to the bill window with two rows.
                StartTests.Feed(form, "KEY 1001 25");

                Assert.True(BillTests.Journal(kassa, form, "|09902|"));
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetBonierfenster && OD.OMDaten.OMList.Count == 2));
            }
        }

        /// <summary>Nine rows come a page of eight at a time and page both ways; a row sent to the kitchen is not counted down, counting up books anew.</summary>
        [Fact]
        public void NineRowsArePagedAndAPrintedRowIsNotCountedDown()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                // Positions 0002 to 0009 are booked one at a time. Each round waits until the last
                // list row carries the new position; for n = 9 that is 0009|.
                for (int n = 2; n <= 9; n++)
                {
                    StartTests.Feed(form, "LIST 1001 GETR 1 0 1");
                    Assert.True(BillTests.Until(form, () => OD.OMDaten.OMList.Count > 0 && OD.OMDaten.OMList.Last().StartsWith(string.Format("{0:D4}|", n))));
                }
                // Only one page of eight rows is held, so after nine bookings the list shows 0002
                // to 0009.
                Assert.Equal(8, OD.OMDaten.OMList.Count);
                StartTests.Feed(form, "KEY 1001 26");
                // Page up is journaled with the current top row, 0002, and brings 0001 to the top.
                Assert.True(BillTests.Journal(kassa, form, "order: PGUP|0002"));
                Assert.True(BillTests.Until(form, () => OD.OMDaten.OMList.Count > 0 && OD.OMDaten.OMList[0].StartsWith("0001|")));
                StartTests.Feed(form, "KEY 1001 27");
                // Page down is journaled with the bottom row of that page, 0008, and brings 0002
                // back to the top.
                Assert.True(BillTests.Journal(kassa, form, "order: PGDN|0008"));
                Assert.True(BillTests.Until(form, () => OD.OMDaten.OMList.Count > 0 && OD.OMDaten.OMList[0].StartsWith("0002|")));

                StartTests.Feed(form, "KEY 1001 30");
                // After key 30 the top row's field 6 reads J.
                Assert.True(BillTests.Until(form, () => OD.OMDaten.OMList.Count == 8 && OD.OMDaten.OMList[0].Split('|')[6] == "J"));
                StartTests.Feed(form, "KEY 1001 101 MENGE_KORREKTUR");
                StartTests.Feed(form, "KEY 1001 101");
                // On the row marked J, the MENGE_KORREKTUR touch and touch 101 give a new
                // BONIERUNG of quantity 0001. The journal file in WS1 never gets an UPDATETI.
                Assert.True(BillTests.Journal(kassa, form, "order: BONIERUNG|0002|+|0001|1002|"));
                Assert.DoesNotContain("UPDATETI", File.ReadAllText(kassa.File("WS1/journal.txt")));
            }
        }

        /// <summary>Zoom shows the POS's message box, the box requests are answered, power off ends the terminal's screen.</summary>
        [Fact]
        public void MessageBoxesAndBoxRequestsAreAnsweredAndPowerOffEndsTheScreen()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                StartTests.Feed(form, "KEY 1001 31");
                // Key 31 shows the till's message box with the table as title and its content as
                // text.
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("MsgBox(3, \"Tisch 12\", \"2 Cola\")")));
                Menu(form, "ZIFFER W-BON");
                Assert.True(BillTests.Journal(kassa, form, "order: OK"));
                Menu(form, "ZIFFER SA-NR");
                // ZIFFER W-BON is answered with OK, and ZIFFER SA-NR with a receipt number.
                Assert.True(BillTests.Journal(kassa, form, "order: Beleg 000125"));

                string log = null;
                // WriteLog.LogLine is static, so lines logged by anything while the test runs are
                // collected.
                WriteLog.LogLine += (s, line) => log += line;
                StartTests.Feed(form, "OFF 1001");

                // The power-off state and its log line are checked without waiting, so OFF is
                // handled before Feed returns.
                Assert.Same(OD.GetPowerOffState, OD.GetState());
                Assert.Contains("POWER OFF", log);

                // switched on again, the terminal logs in anew
                StartTests.Feed(form, "ON 1001");
                StartTests.Feed(form, "INPUT 1001 1");
                Assert.Same(OD.GetTischplan, OD.GetState());
                StartTests.Feed(form, "INPUT 1001 13");
                // A new login lands on the table plan, and table 13 is journaled as
                // 0000000000001300 with an empty bill.
                Assert.True(BillTests.Journal(kassa, form, "table: 0000000000001300"));
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetBonierfenster && OD.OMDaten.OMList.Count == 0));
            }
        }

        [Fact]
        public void CancelledInputsSendTheCancelAnswerOfTheirScreen()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                StartTests.Feed(form, "KEY 1001 111 STORNO");
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("runmacro(86)")));
                // An INPUT line with no value cancels the prompt, and the quantity prompt answers
                // C.
                StartTests.Feed(form, "INPUT 1001");
                Assert.True(BillTests.Journal(kassa, form, "ask: C"));

                // Key 28 leaves the table first, because Function requires the table plan.
                StartTests.Feed(form, "KEY 1001 28");
                FunctionMenuTests.Function(form, 2, () => OD.GetState() == OD.GetDboxTischnummer);
                StartTests.Feed(form, "INPUT 1001");
                Assert.True(BillTests.Journal(kassa, form, "dialog: C"));

                FunctionMenuTests.Function(form, 6, () => OD.GetState() == OD.GetDboxReadChip);
                // A LEGIC card in the chip dialog is answered with CCHIP.
                StartTests.Feed(form, "CARD 1001 LEGIC");
                Assert.True(BillTests.Journal(kassa, form, "dialog: CCHIP"));

                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetTischplan));
                StartTests.Feed(form, "KEY 1001 22");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetBelegteTische));
                // Key 1 on the open-tables screen cancels it, journaled as open: C.
                StartTests.Feed(form, "KEY 1001 1");
                Assert.True(BillTests.Journal(kassa, form, "open: C"));
            }
        }

        [Fact]
        public void AnIdleTableIsLeftAfterTheSetTime()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa, "[OM1001]\nTischNachEinerMinuteVerlassen=1\n"))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                // Before the clock is moved the terminal has not been switched off.
                Assert.DoesNotContain("Poff(1)", form.axOman.Calls(1001));
                // a minute has passed since the last redraw
                typeof(clsBonierfenster).GetField("vglDateTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .SetValue(OD.GetBonierfenster, DateTime.Now.AddSeconds(-61));

                // With the stored time 61 seconds back, the bill window journals T-TI and switches
                // the terminal off with Poff(1).
                Assert.True(BillTests.Journal(kassa, form, "order: T-TI"));
                Assert.Contains("Poff(1)", form.axOman.Calls(1001));
            }
        }

        /// <summary>A menu's side dishes are picked as a group and booked with it.</summary>
        [Fact]
        public void TheSideDishGroupOfAMenuIsPickedAndBooked()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                StartTests.Feed(form, "LIST 1001 SPEI 4 0 1");
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("ListfileShow(\"DBGR\", 1, 0, 0)")));
                // Checked without waiting: the group list's type is set along with showing DBGR.
                Assert.Contains("SetListType(4, 12, 6, 0)", form.axOman.Calls(1001));

                StartTests.Feed(form, "LIST 1001 DBGR 0 1 2");
                // The last field of each LIST line comes back as a five-digit count: 2 for article
                // 3001 and 1 for article 3002, in one sides line.
                StartTests.Feed(form, "LIST 1001 DBGR 1 0 1");

                Assert.True(BillTests.Journal(kassa, form, "sides: OK / 00002|3001| / 00001|3002|"));
                Assert.True(BillTests.Until(form, () => OD.OMDaten.OMList.Count == 4 && OD.OMDaten.OMList[3].Contains("|Reis|")));
            }
        }

        /// <summary>The menu card's skip key books the terminal's fax article, whose sketch the till then asks.</summary>
        [Fact]
        public void TheMenuCardSkipBooksTheFaxArticle()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa, "[OM1001]\nFaxArtikel=02004\n"))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                Menu(form, "74");

                Assert.True(BillTests.Journal(kassa, form, "order: BONIERUNG|0001|+|0001|02004|"));
                // The booked fax article makes the till ask for its sketch through macro 103.
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("runmacro(103)")));
            }
        }
    }
}
