using System;
using System.IO;
using System.Windows.Forms;
using KassePelrivexGalvonia;
using Xunit;

namespace Tests.Kasse
{
    /// <summary>
    /// The bridge as it starts: frmOM with an INI of two terminals, the till stand-in for
    /// workstation 1, terminal events through the control's channel.
    /// </summary>
    public class StartTests
    {
        internal static frmOM Start(StandIn kassa, string options = "")
        {
            // the bridge runs as on a German Windows: quantities and amounts carry a decimal comma
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            string ini = kassa.File("Galvonia.ini");
            // Terminals 1001 and 1002 go under [OM]. The options are appended after that section,
            // so they need a section header of their own, such as "[OM1001]", or they land in
            // [OM].
            File.WriteAllText(ini, "[Galvonia]\nPath=" + kassa.Folder + "\nPathOM=" + kassa.Folder + "/OM\nDoNotCheckKasseStart=1\n[OM]\n1001=1\n1002=2\n" + options);
            frmOM form = new frmOM(ini);
            // Reading Handle makes WinForms create the control's window handle before the form is
            // returned; the value itself is not used.
            IntPtr handle = form.axOman.Handle;
            return form;
        }

        internal static void Feed(frmOM form, string line)
        {
            form.axOman.Feed(line);
            // DoEvents lets the form process the messages the fed line queued before the test
            // asserts.
            Application.DoEvents();
        }

        [Fact]
        public void PowerOnInitialisesTheTerminalAndShowsTheLogin()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = Start(kassa))
            {
                Feed(form, "ON 1001");

                var calls = form.axOman.Calls(1001);
                Assert.Contains("RamdiskFormat()", calls);
                Assert.Contains("ListfileOpen(\"WAGR\")", calls);
                Assert.Contains("ListfileOpen(\"SPEI\")", calls);
                int start = calls.IndexOf("runmacro(104)");
                Assert.Equal(new[] { "runmacro(83)", "runmacro(72)", "runmacro(65)", "GetInfo(0)" }, calls.GetRange(start + 1, 4));
                Assert.Equal("runmacro(54)", calls[calls.LastIndexOf("opendevice(16)") + 1]);
                GalvoniaDevice OD = form.Devices[1001];
                Assert.Same(OD.GetAnmeldung, OD.GetState());
                // The checksum file appears later, so the wait keeps pumping messages until it
                // exists.
                Assert.True(StandIn.WaitFor(() => { Application.DoEvents(); return File.Exists(kassa.File("OM/chk1001.bew")); }, 5));
                // Powering on 1001 leaves the other terminal untouched.
                Assert.Empty(form.axOman.Calls(1002));
            }
        }

        [Fact]
        public void ASecondPowerOnWithTheSameChecksumsDoesNotReloadTheTerminal()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = Start(kassa))
            {
                Feed(form, "ON 1001");
                Assert.True(StandIn.WaitFor(() => { Application.DoEvents(); return File.Exists(kassa.File("OM/chk1001.bew")); }, 5));
                Feed(form, "OFF 1001");
                // After the list is cleared, only the second power-on's calls are checked.
                form.axOman.Calls(1001).Clear();

                // With chk1001.bew present, the ramdisk format and the WAGR list are skipped, yet
                // macro 104 still runs.
                Feed(form, "ON 1001");

                var calls = form.axOman.Calls(1001);
                Assert.DoesNotContain("RamdiskFormat()", calls);
                Assert.DoesNotContain("ListfileOpen(\"WAGR\")", calls);
                Assert.Contains("runmacro(104)", calls);
                Assert.Equal("runmacro(54)", calls[calls.LastIndexOf("opendevice(16)") + 1]);
            }
        }

        [Fact]
        public void AStaffLoginAnsweredByThePosOpensTableEntryAndThenOrderEntry()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = Start(kassa))
            {
                GalvoniaDevice OD = form.Devices[1001];
                Feed(form, "ON 1001");

                // Input 1 on the login mask logs in staff 1 and loads the article groups.
                Feed(form, "INPUT 1001 1");

                Assert.True(OD.OMDaten.HashArtikel.Contains("GETR"));
                Assert.Same(OD.GetTischplan, OD.GetState());
                Assert.Contains("runmacro(51)", form.axOman.Calls(1001));

                // The move to order entry waits on the till, so the wait polls its requests with
                // ReadKasseRequests.
                Feed(form, "INPUT 1001 12");

                Assert.True(StandIn.WaitFor(() => { form.ReadKasseRequests(); return OD.GetState() == OD.GetBonierfenster; }, 5));
                Assert.Contains("runmacro(50)", form.axOman.Calls(1001));
            }
        }

        /// <summary>The login mask takes a number or a card: the card's number is the mask's entry.</summary>
        [Fact]
        public void AStaffCardReadOnTheLoginMaskLogsIn()
        {
            using (StandIn kassa = new StandIn("kassa/kassa.py", ". 1"))
            using (frmOM form = Start(kassa))
            {
                GalvoniaDevice OD = form.Devices[1001];
                Feed(form, "ON 1001");

                Feed(form, "CARD 1001 ISO 2");

                Assert.Same(OD.GetTischplan, OD.GetState());
                Assert.True(BillTests.Journal(kassa, form, "login: 2"));
            }
        }
    }
}
