/*
 * Builds Hermes widgets on the SOL device through OnSol, so they are created on the device's event
 * thread. It then checks the record lines starting with "2 " for what was sent, and sends events
 * back through Control to see them reach the widgets. Created and the item strings spell widget
 * and record ids as little-endian hex. Handlers write into lists that the test polls with
 * StandIn.WaitFor, because events arrive on the device's thread, not the test's. ShowCoffee and
 * Order give the list tests a shown one-record list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.Data;
using GALVONIA.WelraNor.Hermes.Forms;
using Xunit;

namespace Tests.Hermes
{
    public class WidgetTests : Hermes
    {
        /// <summary>
        /// Serial 7303 and control port 25303 for this class's device.
        /// </summary>
        public WidgetTests() : base(7303, 25303)
        {
        }

        /// <summary>
        /// Sends "event &lt;name&gt; &lt;widget id&gt; &lt;hex&gt;" to the control port and returns
        /// its reply. The tests expect a reply starting with "ok".
        /// </summary>
        private string Event(string name, Widget widget, string hex = "")
        {
            return Control("event " + name + " " + widget.ID + " " + hex);
        }

        /// <summary>
        /// "81", then the id's low byte, its high byte and the type, each as two hex digits. For
        /// example, id 0x0203 with type 5 gives "81030205".
        /// </summary>
        private static string Created(Widget widget, WidgetType type)
        {
            return "81" + (widget.ID & 0xFF).ToString("x2") + (widget.ID >> 8).ToString("x2") + ((int)type).ToString("x2");
        }

        [Fact]
        public void WidgetsAreCreatedOnTheSolAndItsEventsReachThem()
        {
            RecordDefinition order = Order();
            Form form = null;
            PopupForm popup = null;
            List list = null;
            ListItem coffee = null;
            TabWidget tabs = null;
            Textbox textbox = null;
            CheckBox check = null;
            RadioButton radio = null;
            ToggleButton toggle = null;
            DropDownMenu menu = null;
            Fax fax = null;
            Keyboard keyboard = null;
            PaintTouch paint = null;
            List<string> seen = new List<string>();
            // Every widget, handler and Show runs inside one OnSol call, so all their telegrams
            // are queued before the test reads the record.
            OnSol(() =>
            {
                form = new Form(hermes);
                list = new List(form);
                list.Group.Definition = order;
                coffee = new ListItem(order);
                coffee.Cells[0].Value = "Coffee";
                list.Group.Add(coffee);
                list.CellButtonClick += (s, e) => seen.Add("cell " + e.Item.Cells[0].Value + " " + e.Location.X);
                coffee.Expanded += (s, e) => seen.Add("expanded");
                tabs = new TabWidget(form);
                tabs.Pages.Add("Drinks");
                tabs.Pages.Add("Food");
                tabs.SelectedIndexChanged += (s, e) => seen.Add("tab " + tabs.SelectedIndex);
                textbox = new Textbox(form);
                textbox.Text = "Table 4";
                check = new CheckBox(form);
                radio = new RadioButton(form);
                toggle = new ToggleButton(form);
                menu = new DropDownMenu(form);
                menu.MenuItems.Add("Print");
                menu.MenuItems.Add("Pay").Click += (s, e) => seen.Add("pay");
                fax = new Fax(form);
                keyboard = new Keyboard(form);
                paint = new PaintTouch(form);
                paint.DrawLine(0, 0, 10, 10);
                paint.TouchRect(0, 0, 20, 20, 5);
                paint.Click += (s, e) => seen.Add("touch " + e.RectID);
                form.PostbackComplete += (s, e) => seen.Add("postback");
                form.Show();
                // DoPostback is called here so the postback-complete event sent later can raise
                // PostbackComplete.
                form.DoPostback();
                popup = new PopupForm(hermes);
                popup.PopupCancelled += (s, e) => seen.Add("cancelled");
                popup.Show();
                // The message box is the last thing created, so its text in the record is what the
                // test waits for below.
                MessageBox.Show(hermes, "Print the bill?", MessageBoxButtons.OKAY, "bill", (reason, state) => seen.Add(reason + " " + state));
            });
            Assert.True(StandIn.WaitFor(() => Record().Any(l => l.StartsWith("2 ") && l.Contains(Hex("Print the bill?"))), 10));
            string frontend = string.Join("\n", Record().Where(l => l.StartsWith("2 ")));
            Assert.Contains(Created(list, WidgetType.LIST), frontend);
            Assert.Contains(Created(tabs, WidgetType.TABWIDGET), frontend);
            Assert.Contains(Created(textbox, WidgetType.TEXTBOX), frontend);
            Assert.Contains(Created(check, WidgetType.CHECKBOX), frontend);
            Assert.Contains(Created(radio, WidgetType.RADIOBUTTON), frontend);
            Assert.Contains(Created(menu, WidgetType.DROP_DOWN_MENU), frontend);
            Assert.Contains(Created(fax, WidgetType.FAX), frontend);
            Assert.Contains(Created(keyboard, WidgetType.KEYBOARD), frontend);
            Assert.Contains(Created(paint, WidgetType.PAINT_AND_TOUCH), frontend);
            Assert.Contains(Hex("Coffee"), frontend);
            Assert.Contains(Hex("Table 4"), frontend);

            // Group id 0 as four hex zeros, then the item id low byte first: the same layout as
            // Created.
            string item = "0000" + (coffee.Id & 0xFF).ToString("x2") + (coffee.Id >> 8).ToString("x2");
            // The x field 0a00 is 10 little-endian, which the handler records as "cell Coffee 10".
            Assert.StartsWith("ok", Event("cell", list, item + "00 05 01 0a00 0500"));
            Assert.StartsWith("ok", Event("expanded", list, item));
            Assert.StartsWith("ok", Event("tab-selected", tabs, "01"));
            Assert.StartsWith("ok", Event("text", textbox, "03 05" + Hex("Tisch")));
            Assert.StartsWith("ok", Event("changed", check, "01"));
            Assert.StartsWith("ok", Event("changed", radio, "01"));
            Assert.StartsWith("ok", Event("clicked", menu, "01"));
            // no Click handler: the toggle's state still follows the SOL
            Assert.StartsWith("ok", Event("clicked", toggle, "01"));
            // The bitmap's first row is then compared against the bits of a5 (1010 0101), most
            // significant bit first, with a set bit shown as a black pixel.
            Assert.StartsWith("ok", Event("fax", fax, "03 0000 0000 0800 0100 00 01 a5"));
            // 0500 is rectangle id 5, the id given to TouchRect above.
            Assert.StartsWith("ok", Event("clicked", paint, "0500"));
            Assert.StartsWith("ok", Event("postback-complete", form));
            Assert.StartsWith("ok", Event("popup-cancelled", popup));
            // The message box's id is the second space-separated field of the record line that
            // holds its text.
            string box = Record().First(l => l.StartsWith("2 ") && l.Contains(Hex("Print the bill?"))).Split(' ')[1];
            Assert.StartsWith("ok", Control("event message-button " + box + " 01"));
            string[] expected = { "cell Coffee 10", "expanded", "tab 1", "pay", "touch 5", "postback", "cancelled", "OKAY bill" };
            // `seen` is filled on the device's thread, so its count is read under a lock until all
            // eight events have arrived.
            Assert.True(StandIn.WaitFor(() => { lock (seen) return seen.Count >= expected.Length; }, 10), string.Join(", ", seen));
            // The events must arrive in the order they were sent.
            Assert.Equal(expected, seen.ToArray());
            // The text, check, radio and toggle states are set from the events alone, since those
            // widgets have no handlers here.
            Assert.Equal("Tisch", textbox.Text);
            Assert.Equal(CheckBoxState.CHECKED, check.Checked);
            Assert.True(radio.Checked);
            Assert.True(toggle.Checked);
            System.Drawing.Bitmap image = fax.GetFaxBitmap();
            Assert.Equal(new[] { true, false, true, false, false, true, false, true },
                Enumerable.Range(0, 8).Select(x => image.GetPixel(x, 0).ToArgb() == System.Drawing.Color.Black.ToArgb()));
        }

        /// <summary>The order definition of the list tests: one text cell, shown as a button.</summary>
        private static RecordDefinition Order()
        {
            // One raw-text cell definition and a default template whose single cell fills 100
            // percent as a button.
            return new RecordDefinition(1, "Order", "", new List<CellDefinition> { new CellDefinition(CellType.Rawtext) },
                new List<RecordTemplate> { new RecordTemplate(RecordTemplate.DefaultName, 20, null,
                    new List<CellTemplate> { new CellTemplate(100, UnitType.PERCENT, ListWidgetType.Button, "List", false) }) });
        }

        /// <summary>A list of orders with one record, Coffee, shown on the SOL.</summary>
        private List ShowCoffee()
        {
            List list = null;
            OnSol(() =>
            {
                Form form = new Form(hermes);
                list = new List(form);
                list.Group.Definition = Order();
                ListItem coffee = new ListItem(list.Group.Definition);
                coffee.Cells[0].Value = "Coffee";
                list.Group.Add(coffee);
                form.Show();
            });
            // Waits until the list with Coffee has gone out, so later record lines come after it.
            Assert.True(StandIn.WaitFor(() => Record().Any(l => l.StartsWith("2 ") && l.Contains(Hex("Coffee"))), 10));
            return list;
        }

        [Fact]
        public void AnExpandOrCollapseOfARecordJustRemovedIsReportedAsInvalid()
        {
            List list = ShowCoffee();
            ListItem coffee = list.Group[0];
            List<string> invalid = new List<string>();
            list.EventFromInvalidListItem += (s, e) => { lock (invalid) invalid.Add(e.GroupId + " " + e.ItemId); };
            // The id is kept before removal, because the events below must name a record the list
            // no longer has.
            int id = coffee.Id;
            OnSol(() => list.Group.Remove(coffee));
            string item = "0000" + (id & 0xFF).ToString("x2") + (id >> 8).ToString("x2");
            Assert.StartsWith("ok", Event("expanded", list, item));
            Assert.StartsWith("ok", Event("collapsed", list, item));
            Assert.True(StandIn.WaitFor(() => { lock (invalid) return invalid.Count >= 2; }, 10), string.Join(", ", invalid));
            // Both the expand and the collapse come back as group 0 with the removed id.
            Assert.Equal(new[] { "0 " + id, "0 " + id }, invalid.ToArray());
        }

        [Fact]
        public void DestroyingTheSecondOfTwoLikePagesKeepsTheFirst()
        {
            TabWidget tabs = null;
            TabPage drinks = null;
            OnSol(() =>
            {
                Form form = new Form(hermes);
                tabs = new TabWidget(form);
                drinks = tabs.Pages.Add("Drinks");
                TabPage more = tabs.Pages.Add("Drinks");
                form.Show();
                // Destroy runs after Show, on the event thread, with both pages holding the same
                // text "Drinks".
                more.Destroy();
            });
            // Only the destroyed page goes; the first keeps its object and index 0.
            Assert.Same(drinks, tabs.Pages.Single());
            Assert.Equal(0, drinks.Index);
        }

        [Fact]
        public void AStoredPaintWithTextByIdLoadsTheStepsAfterIt()
        {
            string path = Path.Combine(firmware, "Sketch");
            string errors = null;
            Form loaded = null;
            OnSol(() =>
            {
                // the stored form as a designer writes it, its paint widget drawing a text by id and then a line
                Frontend designer = new Frontend(new GALVONIA.WelraNor.Hermes.Resources.ResourcesImpl.TempResources());
                Form design = (Form)designer.CreateForm(1, "Sketch", FormType.Form);
                PaintTouch paint = new PaintTouch(design) { Name = "paint" };
                List<byte> steps = new List<byte>(PaintTouch.CreateDrawTextByIdCommand(1, 5, 6));
                steps.AddRange(PaintTouch.CreateDrawLineCommand(0, 0, 10, 10));
                using (FileStream file = File.Create(path))
                {
                    designer.SaveForm(file, design);
                    // The paint widget's steps follow the saved form as a frontend command block
                    // addressed to the widget's id.
                    byte[] block = HermesCommandBuilder.CreateCMDBlock(HermesService.FRONTEND, paint.ID, steps).RawData;
                    file.Write(block, 0, block.Length);
                }
                loaded = Frontend.LoadFormResource(path, new GALVONIA.WelraNor.Hermes.Resources.ResourcesImpl.TempResources(), ref errors);
            });
            // Empty, not null: the load ran and collected no errors.
            Assert.Equal(string.Empty, errors);
            // The text-by-id step must not stop loading: the line after it is still read, in
            // order.
            Assert.Equal(new[] { (int)HermesFrontendCommand.PAINT_TOUCH_DRAW_TEXT_BY_ID, (int)HermesFrontendCommand.PAINT_TOUCH_DRAW_LINE },
                loaded.ChildWidgets.OfType<PaintTouch>().Single().DrawCommands.Select(c => c.CommandId));
        }

        [Fact]
        public void ARecordOfASetLoadedWhileTheListIsClearedIsRemovedToo()
        {
            List list = ShowCoffee();
            RecordDefinition order = list.Group.Definition;
            // Later record lines are taken from this count on.
            int before = Record().Length;
            OnSol(() =>
            {
                RecordSet drinks = new RecordSet(5, order, "Drinks") { new GALVONIA.WelraNor.Hermes.Data.Record(order), new GALVONIA.WelraNor.Hermes.Data.Record(order) };
                list.Group.Append(drinks);
                // the old order and the first drink of the set go
                list.Group.RemoveAt(0);
                // After the first RemoveAt, index 0 is the set's first drink, so this call removes
                // it.
                list.Group.RemoveAt(0);
            });
            Assert.True(StandIn.WaitFor(() => Record().Length > before, 10));
            // clear the root records, load set 5, remove the drink's root record
            Assert.Matches("^2 " + list.ID + " a7ac0500a6[0-9a-f]{4}$", Record().Skip(before).Single(l => l.StartsWith("2 " + list.ID + " ")));
        }
    }
}
