/*
 * Runs the AllaVik entry point on its own STA thread, waits for its MainForm, compares the form's
 * port list with the machine's serial ports, closes the form and checks the rescue log for the
 * start line. A second test opens a port that does not exist and expects the error to show in the
 * state label.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AllaVik;
using Xunit;

namespace Tests.AllaVik
{
    public class StartTests
    {
        [Fact]
        public void StartOpensTheWindowWithThePortsAndWritesTheLog()
        {
            MainForm form = null;
            // The entry point runs its message loop on this thread, so the test reaches the form
            // only through Invoke.
            Thread ui = new Thread(() => typeof(MainForm).Assembly.EntryPoint.Invoke(null, null));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Polls up to 200 times at 50 ms, about ten seconds in all.
            for (int i = 0; i < 200 && form == null; i++)
            {
                Thread.Sleep(50);
                form = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
            }
            Assert.NotNull(form);
            string[] items = (string[])form.Invoke(new Func<string[]>(() => form.portBox.Items.Cast<string>().ToArray()));
            // Both lists are sorted, so the order of the box's items is not tested.
            Assert.Equal(SerialPort.GetPortNames().OrderBy(p => p), items.OrderBy(p => p));
            form.Invoke(new MethodInvoker(form.Close));
            Assert.True(ui.Join(10000));

            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Galvonia/SystemCenter/Logs/rescue.log");
            // FileShare.ReadWrite lets the log be read while another handle may still hold it open
            // for writing.
            using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("AllaVik started", reader.ReadToEnd());
        }

        [Fact]
        public void OpeningAPortThatDoesNotExistShowsItsError()
        {
            using (MainForm form = new MainForm())
            {
                // A failed open is expected to leave ComPort null and set a non-empty lastError,
                // which the label shows.
                form.OpenPort("/dev/ttyS_missing");
                Assert.Null(Rs232.ComPort);
                Assert.NotEqual("", Rs232.lastError);
                Assert.Equal(Rs232.lastError, form.stateLabel.Text);
            }
        }
    }
}
