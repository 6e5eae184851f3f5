using KassePelrivexGalvonia;
using Xunit;

namespace Tests.Kasse
{
    /// <summary>Order entry on a terminal, with the till stand-in answering.</summary>
    public class OrderTests
    {
        [Fact]
        public void AnArticlePickedFromAGroupListIsBookedAtThePos()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = StartTests.Start(kassa))
            {
                GalvoniaDevice OD = BillTests.OpenTable(form);

                // Once the till has answered, nothing waits in the booking list; the picked
                // article shows only as the first order row.
                Assert.Empty(OD.OMDaten.ListBonierung);
                Assert.StartsWith("0001|+|0002|1001|Cola|", OD.OMDaten.OMList[0]);
            }
        }
    }
}
