/*
 * Drives terminal 1001 of an frmOM form by feeding it input lines (ON, INPUT, KEY, LIST, CARD) and
 * checks three things: the axOman calls recorded for that terminal, the GalvoniaDevice state, and
 * the lines the till journals. Each test starts its own till process and form. Function is a
 * helper, also called from OrderEntryTests. It needs the table-plan state, clears the recorded
 * calls, opens the function menu with key 23 and then sends the chosen row's key.
 */
using KassePelrivexGalvonia;
using Xunit;

namespace Tests.Kasse
{
    /// <summary>Chef login, open tables, the function menu and the dialogs it opens, with the till stand-in answering.</summary>
    public class FunctionMenuTests
    {
        [Fact]
        public void TheChefPicksAnOperatorAndLogsInWithHisCode()
        {
            // Nested using blocks dispose the form first and the till process after it.
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = form.Devices[1001];
                StartTests.Feed(form, "ON 1001");
                // The 42 entered here is the number that later passes as code 0042; code 0001 is
                // turned down.
                StartTests.Feed(form, "INPUT 1001 42");
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("printoem(\"Name: Chef\")")));

                StartTests.Feed(form, "KEY 1001 29");
                // The till journals the pick of BDXX row 1 as operator 2.
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("ListfileShow(\"BDXX\", 1, 0, 0)")));
                StartTests.Feed(form, "LIST 1001 BDXX 1 0");
                Assert.True(BillTests.Journal(kassa, form, "operators: OK|2|"));

                // Digits are typed only after macro 113 has run a second time.
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).FindAll(c => c == "runmacro(113)").Count == 2));
                StartTests.Feed(form, "KEY 1001 49");
                StartTests.Feed(form, "KEY 1001 28");
                // The first code is journaled as 0001, answered with the "Code falsch" box, and
                // macro 113 runs a third time before the retry.
                Assert.True(BillTests.Journal(kassa, form, "chef: OK|0001|"));
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("MsgBox(3, \"Anmeldung\", \"Code falsch\")")));
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).FindAll(c => c == "runmacro(113)").Count == 3));
                StartTests.Feed(form, "KEY 1001 52");
                StartTests.Feed(form, "KEY 1001 50");
                StartTests.Feed(form, "KEY 1001 28");
                Assert.True(BillTests.Journal(kassa, form, "chef: OK|0042|"));
                // Only the accepted code brings the terminal to the table plan.
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetTischplan));
            }
        }

        [Fact]
        public void ALeftTableIsOpenedAgainFromTheOpenTables()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                // Key 28 leaves the open table, so the terminal is back on the table plan before
                // the open-tables list is asked for.
                StartTests.Feed(form, "KEY 1001 28");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetTischplan));

                StartTests.Feed(form, "KEY 1001 22");
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("ListfileShow(\"BLTI\", 1, 0, 0)")));
                // Picking BLTI row 0 reopens table 12, journaled as 0000000000001200, with its one
                // row back in the bill window.
                StartTests.Feed(form, "LIST 1001 BLTI 0 0");

                Assert.True(BillTests.Journal(kassa, form, "open: 0000000000001200"));
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetBonierfenster && OD.OMDaten.OMList.Count == 1));
            }
        }

        /// <summary>Table entry's function menu: each function opens a dialog whose answer the till gets.</summary>
        [Fact]
        public void TheFunctionMenuOpensTheTableNumberTwoButtonAndHksDialogs()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = form.Devices[1001];
                StartTests.Feed(form, "ON 1001");
                StartTests.Feed(form, "INPUT 1001 1");

                Function(form, 2, () => OD.GetState() == OD.GetDboxTischnummer);
                // The comma input 12,5 reaches the till with two decimals in sixteen digits:
                // 0000000000001250.
                StartTests.Feed(form, "INPUT 1001 12,5");
                Assert.True(BillTests.Journal(kassa, form, "dialog: OK|0000000000001250|"));

                Function(form, 3, () => form.axOman.Calls(1001).Contains("printoem(\"Gehen\")"));
                // The dialog's "Gehen" caption is answered by key 17 as BUTTON1.
                StartTests.Feed(form, "KEY 1001 17");
                Assert.True(BillTests.Journal(kassa, form, "dialog: BUTTON1"));

                Function(form, 4, () => OD.GetState() == OD.GetDboxHks);
                StartTests.Feed(form, "KEY 1001 3");
                Assert.True(BillTests.Journal(kassa, form, "dialog: OK"));

                // Key 7 opens no dialog, so Function never evaluates this condition; the till
                // journals ENDE and the terminal returns to login.
                Function(form, 7, () => false);
                Assert.True(BillTests.Journal(kassa, form, "functions: ENDE"));
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetAnmeldung));
            }
        }

        /// <summary>Opens the function menu from table entry and picks a row (key = row + 1).</summary>
        internal static void Function(frmOM form, int key, System.Func<bool> opened)
        {
            GalvoniaDevice OD = form.Devices[1001];
            // Precondition: the menu is only reachable from the table plan.
            Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetTischplan));
            // Clearing first means the runmacro(57) check and the caller's condition see only
            // calls made from here on.
            form.axOman.Calls(1001).Clear();
            StartTests.Feed(form, "KEY 1001 23");
            Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("runmacro(57)")));
            StartTests.Feed(form, "KEY 1001 " + key);
            // Keys of 7 and above skip the wait, because the caller has nothing to wait for.
            if (key < 7) Assert.True(BillTests.Until(form, opened));
        }

        [Fact]
        public void TheChipButtonAndTheChipDialogReadTheCard()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa, "[OM1001]\nIsoCardReader=1\n"))
            {
                GalvoniaDevice OD = form.Devices[1001];
                StartTests.Feed(form, "ON 1001");
                StartTests.Feed(form, "INPUT 1001 1");

                Function(form, 5, () => form.axOman.Calls(1001).Contains("printoem(\"CHIP\")"));
                // the first caption is touch 17, which answers BUTTON1
                var calls = form.axOman.Calls(1001);
                Assert.Equal("TouchStart(17, 72, 0, \"\")", calls[calls.IndexOf("printoem(\"Bar\")") - 2]);
                StartTests.Feed(form, "KEY 1001 19");
                // This is checked without waiting, so key 19 must print the prompt before Feed
                // returns.
                Assert.Contains("printoem(\"Chip wird gelesen\")", form.axOman.Calls(1001));
                StartTests.Feed(form, "CARD 1001 ISO 4711");
                // From the chip button the card number 4711 reaches the till padded to 15
                // characters.
                Assert.True(BillTests.Journal(kassa, form, "dialog: CHIP|4711           |"));

                Function(form, 6, () => OD.GetState() == OD.GetDboxReadChip);
                StartTests.Feed(form, "CARD 1001 ISO 0815");
                // From the chip dialog the same kind of number is padded to 10 characters, as in
                // 0815 followed by six spaces.
                Assert.True(BillTests.Journal(kassa, form, "dialog: 0815      "));
            }
        }
    }
}
