using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Hermes.Data;
using GALVONIA.WelraNor.Hermes.Forms;
using Xunit;

namespace Tests.Hermes
{
    public class ResourceTests : Hermes
    {
        public ResourceTests() : base(7304, 25304)
        {
        }

        [Fact]
        public void ResourcesGoToTheSolWithProgressFormsLoadAndMacrosRun()
        {
            string res = Path.Combine(firmware, "res");
            foreach (string dir in new[] { "forms/(default)", "strings/(default)", "records", "keyboards", "themes", "images" })
                Directory.CreateDirectory(Path.Combine(res, dir));
            // Record definition 1 has one raw text cell and a default template; Save writes it
            // into the records folder, where the download is expected to carry it as records/0001.
            new RecordDefinition(1, "Order", "", new List<CellDefinition> { new CellDefinition(CellType.Rawtext) },
                new List<RecordTemplate> { new RecordTemplate(RecordTemplate.DefaultName, 20, null,
                    new List<CellTemplate> { new CellTemplate(100, UnitType.PERCENT, ListWidgetType.Button, "List", false) }) })
                .Save(Path.Combine(res, "records"));
            File.WriteAllText(Path.Combine(res, "keyboards", "numbers.xml"), "<keyboardDefinition><layers><layer id=\"digits\"/></layers></keyboardDefinition>");
            // 500 bytes counting 0 to 255 and around again, since the byte cast wraps 256 to 0.
            File.WriteAllBytes(Path.Combine(res, "images", "0010"), Enumerable.Range(0, 500).Select(i => (byte)i).ToArray());
            File.WriteAllText(Path.Combine(res, "strings", "(default)", "0001"), "Pay\0");
            // the SOL's macro 3 asks for an echo, so its run is seen on the host
            Directory.CreateDirectory(sol.File("files/res/macros"));
            File.WriteAllBytes(sol.File("files/res/macros/0003"), new byte[] { 0x3A, 0x29, 0xA3, 0xC5, 0x01, 0x80, 0x06, 0, 0, 0x01, 0x02, 0x4D, 0x33 });

            List<int> progress = new List<int>();
            Form order = null;
            byte[] echo = null;
            bool paid = false;
            OnSol(() =>
            {
                Frontend frontend = (Frontend)hermes.Frontend;
                // Every form already on the SOL's frontend is destroyed before the resources load.
                frontend.Forms.Values.ToList().ForEach(f => f.Destroy());
                // the resource form, made as a form designer does: on a frontend of its own
                Frontend designer = new Frontend(new GALVONIA.WelraNor.Hermes.Resources.ResourcesImpl.TempResources());
                Form design = (Form)designer.CreateForm(1, "Order", FormType.Form);
                new Button(design) { Name = "pay", Text = "Pay" };
                // The saved file is what the download carries as forms/(default)/Order.
                using (FileStream file = File.Create(Path.Combine(res, "forms", "(default)", "Order")))
                    designer.SaveForm(file, design);
                hermes.Resources.Init(res);
                // progress.Add collects each percentage the download reports.
                hermes.Resources.Download(progress.Add);
                order = new Form(hermes, "Order");
                // The click handler is attached here, before the control channel feeds the click.
                order.ChildWidgets.OfType<Button>().Single().Click += (s, e) => paid = true;
                hermes.Diagnostics.EchoReplyReceived += (s, e) => echo = e.Data.ToArray();
                hermes.Macros.RunMacro(3);
            });
            Assert.Equal(100, progress.Last());
            // OrderBy is stable, so the list equals its sorted copy only if the percentages never
            // went down.
            Assert.Equal(progress.OrderBy(p => p), progress);
            foreach (string name in new[] { "forms/(default)/Order", "records/0001", "keyboards/numbers.xml", "images/0010", "strings/(default)/0001" })
                Assert.True(StandIn.WaitFor(() => File.Exists(sol.File("files/res/" + name))
                    && File.ReadAllBytes(sol.File("files/res/" + name)).SequenceEqual(File.ReadAllBytes(Path.Combine(res, name))), 10), name);
            // The form's ID goes into the record low byte first, so an ID of 0x0102 reads "0201".
            Assert.Contains("129 0 04" + (order.ID & 0xFF).ToString("x2") + (order.ID >> 8).ToString("x2"), Record());
            Assert.True(StandIn.WaitFor(() => echo != null, 10));
            // The expected echo equals the last two bytes of macro file 3.
            Assert.Equal(new byte[] { 0x4D, 0x33 }, echo);
            Assert.StartsWith("ok", Control("event clicked " + order.ChildWidgets.OfType<Button>().Single().ID));
            Assert.True(StandIn.WaitFor(() => paid, 10));
        }
    }
}
