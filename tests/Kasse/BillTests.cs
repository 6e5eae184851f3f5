/*
 * Runs frmOM against the kassa.py till script, feeds it terminal input through StartTests.Feed,
 * and checks both sides. The terminal calls are read from form.axOman.Calls(1001), and the till's
 * answers from its WS1 journal. Polling goes through Until, which makes the form read pending till
 * requests on each try, so the till's answers are processed while the test waits. OpenTable and
 * OpenBill lead device 1001 from the table plan to a bill for two guests with the payment buttons
 * shown. Each test chains several bills on one device.
 */
using System;
using System.IO;
using System.Linq;
using KassePelrivexGalvonia;
using Xunit;

namespace Tests.Kasse
{
    /// <summary>
    /// Bill, split, guests and the other screens the till opens from the order window, with the
    /// till stand-in answering; its answers are read in its journal.
    /// </summary>
    public class BillTests
    {
        /// <summary>Staff 1 logs in, opens table 12 and books two Cola.</summary>
        internal static GalvoniaDevice OpenTable(frmOM form)
        {
            // Device 1001 is the one every Feed line in these tests addresses.
            GalvoniaDevice OD = form.Devices[1001];
            StartTests.Feed(form, "ON 1001");
            StartTests.Feed(form, "INPUT 1001 1");
            StartTests.Feed(form, "INPUT 1001 12");
            Assert.True(Until(form, () => OD.GetState() == OD.GetBonierfenster));
            // Row 0 of the GETR list, quantity 2, books the two Cola.
            StartTests.Feed(form, "LIST 1001 GETR 0 0 2");
            Assert.True(Until(form, () => OD.OMDaten.OMList.Count == 1));
            return OD;
        }

        internal static bool Until(frmOM form, Func<bool> condition)
        {
            // The form is not left to read till requests on its own; each poll does it, so a
            // condition depending on an answer can come true.
            return StandIn.WaitFor(() => { form.ReadKasseRequests(); return condition(); }, 5);
        }

        internal static bool Journal(StandIn kassa, frmOM form, string line)
        {
            // Read as code page 1252, so umlauts in journal lines compare as written.
            return Until(form, () => File.Exists(kassa.File("WS1/journal.txt")) && File.ReadAllText(kassa.File("WS1/journal.txt"), System.Text.Encoding.GetEncoding(1252)).Contains(line));
        }

        [Fact]
        public void ABillAsksTheGuestCountTakesThePaymentAndPrintsOnTheBeltPrinter()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = OpenTable(form);
                StartTests.Feed(form, "MENU 1001 ZIFFER BAR");
                // 16 is DEVICE_IDS.DEV_OM; the prompt asks for the guest count.
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("GetNumber(16, \"Anzahl G\\xE4ste eingeben\")")));

                StartTests.Feed(form, "INPUT 1001 3");
                // The count 3 reaches the till as the five digits 00003.
                Assert.True(Journal(kassa, form, "guests: OK|+|00003|"));
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("TouchButton(3, 2, 64, 0, \"\", \"***Bar***\")")));

                // a VAT picked from its list leaves the payment's own form
                StartTests.Feed(form, "LIST 1001 MWST 1 0");
                StartTests.Feed(form, "KEY 1001 2");
                // The VAT list pick happens before KEY 2, and the journal then shows a cash bill.
                Assert.True(Journal(kassa, form, "bill: BAR   |BA|1|0"));
                // The bill printed on the belt printer lists the Cola.
                Assert.True(Until(form, () => form.axOman.Calls(1001).Any(c => c.StartsWith("SendSequence(") && c.Contains("Cola"))));
            }
        }

        [Fact]
        public void ARoomChargeIsSignedAndTheSignatureIsPrintedWithTheBill()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                StartTests.Feed(form, "ON 1001");
                StartTests.Feed(form, "INPUT 1001 1");
                // Staff 1 is logged in, so OpenBill finds the table plan.
                OpenBill(form, 12);
                StartTests.Feed(form, "KEY 1001 6");
                // Key 6 opens the room list.
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("ListfileShow(\"ZIMM\", 1, 0, 0)")));
                StartTests.Feed(form, "LIST 1001 ZIMM 0 0");
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("printoem(\"Adler\")")));

                // The signature image, an 80 by 40 white bitmap with one black diagonal line, is
                // saved in the till's folder and fed to the terminal as a fax.
                string image = kassa.File("fax.bmp");
                using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(80, 40))
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
                {
                    g.Clear(System.Drawing.Color.White);
                    g.DrawLine(System.Drawing.Pens.Black, 10, 30, 70, 10);
                    bmp.Save(image, System.Drawing.Imaging.ImageFormat.Bmp);
                }
                // Keys 24 and 25 frame the fax signature.
                StartTests.Feed(form, "KEY 1001 24");
                StartTests.Feed(form, "FAX 1001 " + image);
                StartTests.Feed(form, "KEY 1001 25");

                Assert.True(Journal(kassa, form, "sign: OK"));
                // The till stores the signature under SIGN.
                Assert.True(File.Exists(kassa.File("SIGN/OM112.bmp")));
                // The test treats the sequence starting with \x1Dv0 as the signature printed with
                // the bill.
                Assert.True(Until(form, () => form.axOman.Calls(1001).Any(c => c.StartsWith("SendSequence(\"\\x1Dv0"))));

                // the next guest's room bill, confirmed without signing, prints no signature
                OpenBill(form, 13);
                StartTests.Feed(form, "KEY 1001 6");
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("ListfileShow(\"ZIMM\", 1, 0, 0)")));
                StartTests.Feed(form, "LIST 1001 ZIMM 1 0");
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("printoem(\"Berg\")")));
                StartTests.Feed(form, "KEY 1001 25");
                Assert.True(Until(form, () => form.axOman.Calls(1001).Any(c => c.Contains("Bezahlt"))));
                // OpenBill cleared the call list, so only calls made since table 13 was opened are
                // checked here.
                Assert.DoesNotContain(form.axOman.Calls(1001), c => c.StartsWith("SendSequence(\"\\x1Dv0"));
            }
        }

        /// <summary>Table <paramref name="table"/> with two Cola, its bill for two guests: the payment buttons are shown.</summary>
        internal static GalvoniaDevice OpenBill(frmOM form, int table)
        {
            GalvoniaDevice OD = form.Devices[1001];
            Assert.True(Until(form, () => OD.GetState() == OD.GetTischplan));
            StartTests.Feed(form, "INPUT 1001 " + table);
            Assert.True(Until(form, () => OD.GetState() == OD.GetBonierfenster));
            StartTests.Feed(form, "LIST 1001 GETR 0 0 2");
            Assert.True(Until(form, () => OD.OMDaten.OMList.Count == 1));
            // Cleared after booking, so later checks see only calls made by the bill.
            form.axOman.Calls(1001).Clear();
            StartTests.Feed(form, "MENU 1001 ZIFFER BAR");
            Assert.True(Until(form, () => OD.GetState() == OD.GetRechnungsDruck));
            StartTests.Feed(form, "INPUT 1001 2");
            // The Chip button shows that the payment buttons are up.
            Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("TouchButton(3, 9, 64, 0, \"\", \"Chip\")")));
            return OD;
        }

        /// <summary>The bill's quick key 10 pays cash; a foreign-currency amount is keyed in.</summary>
        [Fact]
        public void TheQuickKeyPaysCashAndAForeignCurrencyAmountIsKeyedIn()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                StartTests.Feed(form, "ON 1001");
                StartTests.Feed(form, "INPUT 1001 1");
                OpenBill(form, 12);
                StartTests.Feed(form, "KEY 1001 10");
                Assert.True(Journal(kassa, form, "bill: BAR   |BA|1|0"));

                OpenBill(form, 13);
                StartTests.Feed(form, "KEY 1001 4");
                // Key 4 opens an edit field prefilled with "4" and runs macro 73.
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("editstring(255, 255, 15, \"4\")")));
                Assert.Contains("runmacro(73)", form.axOman.Calls(1001));
                // Each character is sent as its code: '4' is 52, ',' is 44 and '5' is 53.
                foreach (char c in "4,5") StartTests.Feed(form, "KEY 1001 " + (int)c);
                StartTests.Feed(form, "KEY 1001 17");
                // 4,5 reaches the till as +0000450, the amount in hundredths.
                Assert.True(Journal(kassa, form, "fw: +|0000450"));

                // a bill that only returns a water is negative: its amount keeps its sign when confirmed as shown
                GalvoniaDevice OD = form.Devices[1001];
                Assert.True(Until(form, () => OD.GetState() == OD.GetTischplan));
                StartTests.Feed(form, "INPUT 1001 14");
                Assert.True(Until(form, () => OD.GetState() == OD.GetBonierfenster));
                // The digit keys book an entry whose order line holds "|-|0001|", a returned item.
                foreach (string key in new[] { "1", "-", "*", "1", "0", "0", "2", "OK" }) StartTests.Feed(form, "MENU 1001 ZIFFER " + key);
                Assert.True(Until(form, () => OD.OMDaten.OMList.Count == 1 && OD.OMDaten.OMList[0].Contains("|-|0001|")));
                StartTests.Feed(form, "MENU 1001 ZIFFER BAR");
                Assert.True(Until(form, () => OD.GetState() == OD.GetRechnungsDruck));
                StartTests.Feed(form, "INPUT 1001 2");
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("TouchButton(3, 9, 64, 0, \"\", \"Chip\")")));
                StartTests.Feed(form, "KEY 1001 4");
                // The prefilled amount shows "-3", with its sign.
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("editstring(255, 255, 15, \"-3\")")));
                StartTests.Feed(form, "KEY 1001 17");
                // Confirmed unchanged, -3 reaches the till as -0000300.
                Assert.True(Journal(kassa, form, "fw: -|0000300"));
            }
        }

        /// <summary>A payment from the list of other payments asks the internal account; a voucher's code is keyed in.</summary>
        [Fact]
        public void AnInternalAccountIsPickedAndAVoucherCodeKeyedIn()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                StartTests.Feed(form, "ON 1001");
                // Logging on sends omprint("p") to the terminal.
                Assert.Contains("omprint(\"p\")", form.axOman.Calls(1001));
                StartTests.Feed(form, "INPUT 1001 1");
                OpenBill(form, 12);
                StartTests.Feed(form, "LIST 1001 ZMZM 0 0");
                // Row 0 of the other-payments list books a ZM2 payment of type IK, and the
                // internal-account list follows.
                Assert.True(Journal(kassa, form, "bill: ZM2   |IK|1|0"));
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("ListfileShow(\"INTR\", 1, 0, 0)")));
                StartTests.Feed(form, "LIST 1001 INTR 1 0");
                Assert.True(Journal(kassa, form, "account: K2  "));

                OpenBill(form, 13);
                StartTests.Feed(form, "KEY 1001 8");
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("runmacro(112)")));
                // 'A', 'B' and '1' go as codes 65, 66 and 49, and key 17 confirms.
                foreach (char c in "AB1") StartTests.Feed(form, "KEY 1001 " + (int)c);
                StartTests.Feed(form, "KEY 1001 17");
                Assert.True(Journal(kassa, form, "voucher: OK|AB1|"));
                // the voucher's info is confirmed
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("printoem(\"Gutschein AB1\")")));
                // Key 23 confirms the voucher's info.
                StartTests.Feed(form, "KEY 1001 23");
                Assert.True(Journal(kassa, form, "voucherinfo: OK"));
            }
        }

        /// <summary>A cancelled guest list goes back to the payment, a cancelled payment back to the order window: the bill stays open.</summary>
        [Fact]
        public void ACancelledPaymentLeavesTheBillOpen()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                StartTests.Feed(form, "ON 1001");
                StartTests.Feed(form, "INPUT 1001 1");
                GalvoniaDevice OD = OpenBill(form, 12);
                StartTests.Feed(form, "KEY 1001 5");
                // Key 5 opens the guest list.
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("ListfileShow(\"GAXY\", 1, 0, 0)")));
                // Cleared so the Chip button found below must have been shown again after the
                // cancel.
                form.axOman.Calls(1001).Clear();
                // Column 99 on row 0 cancels the guest list.
                StartTests.Feed(form, "LIST 1001 GAXY 0 99");
                Assert.True(Journal(kassa, form, "guest: CANCELGA"));
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("TouchButton(3, 9, 64, 0, \"\", \"Chip\")")));

                // Key 31 cancels the payment.
                StartTests.Feed(form, "KEY 1001 31");

                Assert.True(Journal(kassa, form, "bill: C"));
                Assert.True(Until(form, () => OD.GetState() == OD.GetBonierfenster && OD.OMDaten.OMList.Count == 1));
                // No OM1.rec file is left at the till after the cancel.
                Assert.False(File.Exists(kassa.File("OM/OM1.rec")));
            }
        }

        /// <summary>A chip payment waits for the card: a Legic number is padded, an ISO number passed on.</summary>
        [Fact]
        public void AChipPaymentTakesTheCardReadByTheTerminal()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa, "[OM1001]\nLegicCardReader=1\nIsoCardReader=1\n"))
            {
                StartTests.Feed(form, "ON 1001");
                StartTests.Feed(form, "INPUT 1001 1");
                OpenBill(form, 12);
                StartTests.Feed(form, "KEY 1001 9");
                Assert.Contains("printoem(\"Chip wird gelesen\")", form.axOman.Calls(1001));
                Assert.Contains("TouchButton(3, 9, 64, 0, \"\", \"Abbruch\")", form.axOman.Calls(1001));
                // an empty read goes back to the payment
                form.axOman.Calls(1001).Clear();
                // A Legic read without a number cancels the chip payment and shows the payment
                // buttons again.
                StartTests.Feed(form, "CARD 1001 LEGIC");
                Assert.True(Journal(kassa, form, "bill: CCHIP"));
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("TouchButton(3, 9, 64, 0, \"\", \"Chip\")")));
                StartTests.Feed(form, "KEY 1001 9");
                StartTests.Feed(form, "CARD 1001 LEGIC 0815");
                // 0815 loses its leading zero and is padded with spaces to ten characters: 815
                // plus seven spaces.
                Assert.True(Journal(kassa, form, "bill: CHIP  |CP|1|0|815       "));

                OpenBill(form, 13);
                StartTests.Feed(form, "KEY 1001 9");
                StartTests.Feed(form, "CARD 1001 ISO 4711");
                // An ISO number goes to the till as read, with no padding.
                Assert.True(Journal(kassa, form, "bill: CHIP  |CP|1|0|4711"));
            }
        }

        /// <summary>A long guest list comes in four lists by initial (one initial missing), a short one after it as one list.</summary>
        [Fact]
        public void ALongAndThenAShortGuestListArePickedFrom()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                // 260 guests with ids 5000 to 5259. Their names start with one of eight initials
                // in turn, and the last field runs from 1 to 9.
                var guests = Enumerable.Range(0, 260).Select(i => (5000 + i) + "|" + "ABHMNSTZ"[i % 8] + "gast" + i + "|" + (i % 9 + 1)).ToList();
                File.WriteAllLines(kassa.File("WS1/GAESTE.txt"), guests);
                StartTests.Feed(form, "ON 1001");
                StartTests.Feed(form, "INPUT 1001 1");
                OpenBill(form, 12);
                StartTests.Feed(form, "KEY 1001 5");
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("ListfileShow(\"GAXY\", 1, 0, 0)")));
                Assert.Contains("ListfileOpen(\"GAXS\")", form.axOman.Calls(1001));
                // Sorted ordinally by name, the first name starting with S or later is Sgast101,
                // so `first` is 5101. Row 0 of the GAXS list must be that guest.
                string first = guests.OrderBy(g => g.Split('|')[1], System.StringComparer.Ordinal).First(g => g.Split('|')[1][0] >= 'S').Split('|')[0];
                StartTests.Feed(form, "LIST 1001 GAXS 0 0");
                Assert.True(Journal(kassa, form, "guest: " + first + "|"));

                // Without GAESTE.txt the till sends its short list, which the test checks as one
                // list.
                File.Delete(kassa.File("WS1/GAESTE.txt"));
                OpenBill(form, 13);
                StartTests.Feed(form, "KEY 1001 5");
                Assert.True(Until(form, () => form.axOman.Calls(1001).Contains("ListfileShow(\"GAXY\", 1, 0, 0)")));
                Assert.Contains("printoem(\"Berg Bruno\\x0D\")", form.axOman.Calls(1001));
                StartTests.Feed(form, "LIST 1001 GAXY 1 0");
                // Row 1 of the short list is guest 4712.
                Assert.True(Journal(kassa, form, "guest: 4712|02"));
            }
        }
    }
}
