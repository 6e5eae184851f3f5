using System.Windows.Forms;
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
                GalvoniaDevice OD = form.Devices[1001];
                StartTests.Feed(form, "ON 1001");
                StartTests.Feed(form, "INPUT 1001 1");
                StartTests.Feed(form, "INPUT 1001 12");
                Assert.True(StandIn.WaitFor(() => { form.ReadKasseRequests(); return OD.GetState() == OD.GetBonierfenster; }, 5));

                StartTests.Feed(form, "LIST 1001 GETR 0 0 2");

                Assert.Empty(OD.OMDaten.ListBonierung);
                Assert.True(StandIn.WaitFor(() => { form.ReadKasseRequests(); return OD.OMDaten.OMList.Count == 1; }, 5));
                Assert.StartsWith("0001|+|0002|1001|Cola|", OD.OMDaten.OMList[0]);
            }
        }
    }
}
