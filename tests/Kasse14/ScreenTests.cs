using System.IO;
using System.Linq;
using KassePelrivexGalvonia;
using Tests.Kasse;
using Xunit;

namespace Tests.Kasse14
{
    /// <summary>Split, invoice correction, messages and the kitchen slip, opened by the till stand-in.</summary>
    public class ScreenTests
    {
        [Fact]
        public void TheSplitTableIsMovedToAnotherTable()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);
                StartTests.Feed(form, "KEY 1001 29");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetDboxSplitten));
                Assert.Contains("runmacro(56)", form.axOman.Calls(1001));

                StartTests.Feed(form, "KEY 1001 30");
                Assert.True(BillTests.Journal(kassa, form, "split: SPLITTUM / 0001|0002"));
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("runmacro(89)")));
                StartTests.Feed(form, "INPUT 1001 15");

                Assert.True(BillTests.Journal(kassa, form, "split: 0000000000001500"));
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetBonierfenster));
                Assert.Empty(OD.OMDaten.OMList);
            }
        }

        [Fact]
        public void AnInvoiceIsPickedForCorrectionFromTheTablePlan()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = form.Devices[1001];
                StartTests.Feed(form, "ON 1001");
                StartTests.Feed(form, "INPUT 1001 1");
                StartTests.Feed(form, "KEY 1001 21");
                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("ListfileShow(\"REKO\", 1, 0, 0)")));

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
                StartTests.Feed(form, "MENU 1001 ZIFFER MB");
                Assert.True(BillTests.Until(form, () => OD.GetState() == OD.GetMessageEmpfangen));
                Assert.Contains(form.axOman.Calls(1001), c => c.Contains("Gast wartet"));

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
                StartTests.Feed(form, "KEY 1001 30");

                Assert.True(BillTests.Until(form, () => form.axOman.Calls(1001).Contains("omprint(\"Bon an Kueche\")")));
                Assert.Contains("printprinter(0, \"2 x Cola\\x0A\")", form.axOman.Calls(0));
                Assert.Equal("printprinter(0, \"\\x1DVB\\x00\")", form.axOman.Calls(0).Last());
            }
        }
    }
}
