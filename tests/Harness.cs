/*
 * Builds a test host around an Excel application object with the add-in connected, and scripts the
 * add-in's modal dialogs from a timer. Host clears the stored options and sets the Started flag,
 * opens a workbook, shows the main window and connects the add-in; Dispose disconnects it and
 * resets the static trial counter the constructor set. Dialogs.Run starts an action, and while
 * that action sits in modal loops, a 50 ms timer matches the topmost visible modal form against a
 * queue of named steps and runs each step on that form's message loop. Extract wraps Run with a
 * fixed walk through the wizard's pages. Parallel test runs are disabled because hosts write
 * shared registry keys and a static counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.AddIns.XLExtractRows;
using AdxRexThread;
using Microsoft.Win32;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XLExtractRows.Tests
{
    /// <summary>Excel's stand-in with the add-in connected, as Excel loads it.</summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// Deleted in the constructor unless keepOptions is set, so each host starts with no stored
        /// options.
        /// </summary>
        public const string OptionsKey = @"Software\Add-in Express\Extract Data for Excel\Options";
        /// <summary>
        /// Holds the Started value; firstStart removes it, otherwise the constructor writes 1.
        /// </summary>
        public const string AddinKey = @"Software\Extract Data for Microsoft Excel";
        public readonly Excel.Application Excel = new Excel.Application();
        public readonly Excel.Workbook Book;
        public readonly Excel.Worksheet Sheet;
        public readonly AddinModule Addin;

        /// <summary>
        /// Everything here is set before Connect: trialDays goes to a static counter, version and
        /// userControl to the application object, and firstStart and keepOptions decide what the
        /// registry holds. The registry and the counter are process-wide, so two hosts alive at
        /// once would share them.
        /// </summary>
        public Host(int trialDays = 30, string version = "16.0", bool firstStart = false, bool keepOptions = false, bool userControl = true)
        {
            RexThreadClass.TrialDaysLeft = trialDays;
            // Passing false means a missing key is not an error, so the very first run does not
            // throw.
            if (!keepOptions) Registry.CurrentUser.DeleteSubKeyTree(OptionsKey, false);
            // CreateSubKey also opens an existing key, so this works on every run.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinKey))
                if (firstStart) key.DeleteValue("Started", false); else key.SetValue("Started", 1);
            Excel.Version = version;
            Excel.UserControl = userControl;
            Book = Excel.Workbooks.Add(Type.Missing);
            Sheet = (Excel.Worksheet)Book.ActiveSheet;
            // Shown before Connect; Buttons and RibbonButton later search this window's ToolStrip
            // controls.
            Excel.MainWindow.Show();
            Addin = new AddinModule();
            Addin.Connect(Excel);
        }

        /// <summary>Name, Dept, City, Age with four rows; Carol's city is empty.</summary>
        public Excel.Range PutTable(string topLeft = "A1")
        {
            // Resize[5, 4] turns the top-left cell into a 5-row, 4-column block, e.g. A1 gives
            // A1:D5 and B2 gives B2:E6.
            Excel.Range range = Excel.get_Range(topLeft).Resize[5, 4];
            // Ages are written as doubles, the type Value2 uses for numbers, so values read back
            // compare equal.
            range.Value2 = new object[,]
            {
                { "Name", "Dept", "City", "Age" },
                { "Alice", "Sales", "Paris", 34.0 },
                { "Bob", "IT", "Berlin", 41.0 },
                { "Carol", "Sales", null, 29.0 },
                { "Dan", "IT", "Rome", 52.0 },
            };
            return range;
        }

        /// <summary>
        /// Collects every item titled Extract Data, at any depth, from the ToolStrips placed
        /// directly on the main window; a new list is built on each read.
        /// </summary>
        public List<ToolStripItem> Buttons
        {
            get
            {
                var items = new List<ToolStripItem>();
                // Declared as null first so the lambda can call itself for nested drop-down menus.
                Action<ToolStripItemCollection> walk = null;
                walk = collection =>
                {
                    foreach (ToolStripItem item in collection)
                    {
                        // A matching item is still searched for children, so a menu and a sub-item
                        // with the same text are both listed.
                        if (item.Text == "Extract Data") items.Add(item);
                        var menu = item as ToolStripDropDownItem;
                        if (menu != null) walk(menu.DropDownItems);
                    }
                };
                foreach (ToolStrip strip in Excel.MainWindow.Controls.OfType<ToolStrip>()) walk(strip.Items);
                return items;
            }
        }

        /// <summary>Makes the cell the selection on the host's first sheet.</summary>
        public void Select(string cell)
        {
            Sheet.Activate();
            Excel.get_Range(cell).Select();
        }

        /// <summary>
        /// First throws InvalidOperationException when no matching button is owned by that tab,
        /// which fails any test that opens the wizard.
        /// </summary>
        public ToolStripItem RibbonButton { get { return Buttons.First(b => b.Owner.Name == "ABLEBITS-TOOLBOX.TAB"); } }

        public void Dispose()
        {
            // Reverses the constructor: the add-in is disconnected before its window is disposed,
            // and the static trial counter goes back to 0.
            Addin.Disconnect();
            Excel.MainWindow.Dispose();
            RexThreadClass.TrialDaysLeft = 0;
        }

        /// <summary>
        /// book is a workbook index; sheet is passed unchanged to get_Item, so it may be an index
        /// or a name.
        /// </summary>
        public Excel.Worksheet SheetOf(int book, object sheet)
        {
            return (Excel.Worksheet)Excel.Workbooks[book].Worksheets.get_Item(sheet);
        }

        /// <summary>The sheet from A1 to its last used cell, as tab-separated lines.</summary>
        public static string Tsv(Excel.Worksheet sheet)
        {
            // Lines start at row 1 and column 1 even when the used range begins further in, so
            // leading empty cells become empty fields; e.g. a used range C3:D4 gives 3 + 2 - 1 = 4
            // lines of 4 fields.
            Excel.Range used = sheet.UsedRange;
            return string.Join("\n", Enumerable.Range(1, used.Row + used.Rows.Count - 1).Select(r =>
                string.Join("\t", Enumerable.Range(1, used.Column + used.Columns.Count - 1).Select(c =>
                    Convert.ToString(((Excel.Range)sheet.Cells[r, c]).Value2, System.Globalization.CultureInfo.InvariantCulture)))));
        }

        public string[] SheetNames(int book)
        {
            return Excel.Workbooks[book].Worksheets.Cast<Excel.Worksheet>().Select(s => s.Name).ToArray();
        }
    }

    /// <summary>Answers the dialogs that an action opens, in order, as a user would.</summary>
    public static class Dialogs
    {
        public static T Find<T>(this Form form, string name) where T : Control
        {
            // Searches nested controls too; Single throws when the name matches no control or
            // several.
            return (T)form.Controls.Find(name, true).Single();
        }

        public static string Text(Form form)
        {
            // A form with a private msgbox_text field reports that field; any other form reports
            // its title.
            FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return field != null ? (string)field.GetValue(form) : form.Text;
        }

        /// <summary>
        /// Setting DialogResult on a modal form ends its modal loop, returning control to the code
        /// that showed it.
        /// </summary>
        public static void Close(this Form form, DialogResult result = DialogResult.Cancel) { form.DialogResult = result; }

        public static bool IsMessageBox(Form form) { return form.GetType().Name == "MessageBoxForm"; }

        /// <summary>Runs start; each step acts on the next modal dialog whose type name is given.
        /// Fails when a step waits more than 20 seconds or throws; the dialogs are then cancelled.</summary>
        public static void Run(Action start, params Tuple<string, Action<Form>>[] steps)
        {
            var queue = new Queue<Tuple<string, Action<Form>>>(steps);
            // Forms whose step is still running, so a later tick cannot hand the same form a
            // second step.
            var busy = new HashSet<Form>();
            Exception failure = null;
            // Moved forward whenever a step starts or ends, so the 20 seconds count from the last
            // progress.
            DateTime deadline = DateTime.Now.AddSeconds(20);
            // Cancels every open modal form and drops the remaining steps, so start can return and
            // the failure can be reported.
            Action giveUp = () =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) f.BeginInvoke((Action)(() => f.Close(DialogResult.Cancel)));
                queue.Clear();
            };
            // This WinForms timer ticks on this thread's message loop, which keeps running inside
            // the modal loops that start opens.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // The last open, visible modal form is taken as the top one.
                    Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                    // A step fits when its name equals the form's type name; the name MessageBox
                    // matches any form whose type is named MessageBoxForm.
                    bool ready = top != null && !busy.Contains(top) && queue.Count > 0 && (top.GetType().Name == queue.Peek().Item1 || (IsMessageBox(top) && queue.Peek().Item1 == "MessageBox"));
                    if (!ready)
                    {
                        // Once the deadline passes while a step waits or a modal form is still
                        // open, the first such failure is kept, everything is cancelled, and the
                        // next try comes 5 seconds later.
                        if (DateTime.Now > deadline && (queue.Count > 0 || top != null))
                        {
                            failure = failure ?? new Exception("No dialog answered in time; waiting for " + (queue.Count > 0 ? queue.Peek().Item1 : "nothing") + ", top is " + (top == null ? "none" : top.GetType().Name + " " + Text(top)));
                            giveUp();
                            deadline = DateTime.Now.AddSeconds(5);
                        }
                        return;
                    }
                    Tuple<string, Action<Form>> step = queue.Dequeue();
                    busy.Add(top);
                    deadline = DateTime.Now.AddSeconds(20);
                    // BeginInvoke lets the tick return at once; a step that opens another dialog
                    // blocks inside its own call while later ticks serve the new dialog.
                    top.BeginInvoke((Action)(() =>
                    {
                        try { step.Item2(top); }
                        catch (Xunit.Sdk.XunitException ex) { failure = failure ?? ex; giveUp(); }
                        catch (Exception ex) { Application.OnThreadException(ex); }
                        finally { busy.Remove(top); deadline = DateTime.Now.AddSeconds(20); }
                    }));
                };
                timer.Start();
                // start blocks until its dialogs close; the timer is disposed when it returns.
                start();
            }
            // The first recorded failure wins; otherwise any steps still queued fail the test,
            // listed by name.
            if (failure != null) throw new Exception("A dialog step failed: " + failure.Message, failure);
            Assert.True(queue.Count == 0, "Dialogs not shown: " + string.Join(", ", queue.Select(q => q.Item1)));
        }

        public static Tuple<string, Action<Form>> On(string dialog, Action<Form> act) { return Tuple.Create(dialog, act); }

        /// <summary>A message box: its text is handed to check, then it is closed with OK.</summary>
        public static Tuple<string, Action<Form>> Message(Action<string> check, DialogResult answer = DialogResult.OK)
        {
            return On("MessageBox", f => { check(Text(f)); f.Close(answer); });
        }

        public static void Press(this Form form, string button)
        {
            var b = form.Find<Button>(button);
            // A hidden or disabled button fails the test instead of being clicked.
            Assert.True(b.Visible && b.Enabled, button + " cannot be pressed");
            b.PerformClick();
        }

        /// <summary>Clicks the check cell of a row in the wizard's column list.</summary>
        public static void ClickCell(DevExpress.XtraTreeList.TreeList tree, int row)
        {
            // Invokes DataGridView's protected OnCellMouseClick on the tree, for column 0 and the
            // given row, with one left click at 5,5, so the handler runs as it does for a real
            // click.
            typeof(DataGridView).GetMethod("OnCellMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tree, new object[] { new DataGridViewCellMouseEventArgs(0, row, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) });
        }

        public static string Page(this Form form)
        {
            // Returns the Name of the selected tab page, such as tsSelectFirstRange, which tests
            // compare against.
            return form.Find<DevExpress.XtraTab.XtraTabControl>("pcMain").SelectedTabPage.Name;
        }

        /// <summary>Opens the wizard from the ribbon and goes through its pages to Finish; each
        /// action runs on its page before Next (or Finish) is pressed.</summary>
        public static void Extract(Host host, Action<Form> columns = null, Action<Form> mode = null, Action<Form> result = null, params Tuple<string, Action<Form>>[] after)
        {
            // The whole walk is a single Wizard step, and the after steps are queued for dialogs
            // that Finish opens. The first two Next presses go from the welcome page to the range
            // page and then to the columns page, so columns, mode and result each run on the page
            // reached after the press before them.
            Run(() => host.RibbonButton.PerformClick(), new[] { On("Wizard", f =>
            {
                f.Press("btnNext");
                f.Press("btnNext");
                if (columns != null) columns(f);
                f.Press("btnNext");
                if (mode != null) mode(f);
                f.Press("btnNext");
                if (result != null) result(f);
                f.Press("btnFinish");
            }) }.Concat(after).ToArray());
        }

        public static void Pump(int times = 5)
        {
            // Lets queued messages run between short sleeps; the default 5 passes take at least 50
            // ms.
            for (int i = 0; i < times; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
        }
    }
}
