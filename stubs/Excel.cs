// Stand-in for Microsoft Excel (the host program) and its interop assembly
// Microsoft.Office.Interop.Excel: a small in-memory application with workbooks, worksheets and
// cell values, written from the add-in's calls. It is not Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// An in-memory imitation of Excel's interop objects: an Application owns Workbooks, each
    /// workbook owns its Sheets and one Window, and Range objects read and write a worksheet's
    /// dictionary of cell values. Activating workbooks or sheets, and changing a window's state,
    /// raise the application's events.
    /// </summary>
    public enum XlCellType { xlCellTypeVisible = 12 }
    public enum XlMousePointer { xlDefault = -4143, xlNorthwestArrow = 1 }
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
    public enum XlWindowState { xlMaximized = -4137, xlMinimized = -4140, xlNormal = -4143 }

    public delegate void AppEvents_SheetEventHandler(object Sh);
    public delegate void AppEvents_WindowEventHandler(Workbook Wb, Window Wn);

    public interface _Application
    {
        object ActiveSheet { get; }
        bool UserControl { get; }
        Workbooks Workbooks { get; }
        Microsoft.Office.Core.CommandBars CommandBars { get; }
        Microsoft.Office.Core.LanguageSettings LanguageSettings { get; }
        XlReferenceStyle ReferenceStyle { get; }
        bool ScreenUpdating { get; set; }
        int SheetsInNewWorkbook { get; set; }
    }

    public interface _Workbook
    {
        void Activate();
    }

    /// <summary>A top-level window of the stand-in; ClassName is what WinAPI.GetClassName reports.</summary>
    public class XlWindow : Form
    {
        public string ClassName;
        public XlWindow(string className) { ClassName = className; }
    }

    public class Application : _Application
    {
        private XlWindow mainWindow;
        public Application()
        {
            Workbooks = new Workbooks(this);
            LanguageSettings = new Microsoft.Office.Core.LanguageSettings(CultureInfo.CurrentCulture.LCID);
            CommandBars = new Microsoft.Office.Core.CommandBars();
        }
        public string Version { get; set; } = "16.0";
        public bool UserControl { get; set; } = true;
        public bool ScreenUpdating { get; set; } = true;
        public bool Interactive { get; set; } = true;
        public XlMousePointer Cursor { get; set; } = XlMousePointer.xlDefault;
        public XlReferenceStyle ReferenceStyle { get; set; } = XlReferenceStyle.xlA1;
        public int SheetsInNewWorkbook { get; set; } = 1;
        public Workbooks Workbooks { get; private set; }
        public Microsoft.Office.Core.CommandBars CommandBars { get; private set; }
        public Microsoft.Office.Core.LanguageSettings LanguageSettings { get; private set; }
        public Workbook ActiveWorkbook { get; internal set; }
        public object ActiveSheet { get { return ActiveWorkbook == null ? null : ActiveWorkbook.ActiveSheet; } }
        public Window ActiveWindow { get { return ActiveWorkbook == null ? null : ActiveWorkbook.Window; } }
        public object Selection
        {
            get { var sheet = ActiveSheet as Worksheet; return sheet == null ? null : sheet.Selection; }
        }

        public event AppEvents_SheetEventHandler SheetActivate, SheetDeactivate;
        public event AppEvents_WindowEventHandler WindowActivate, WindowDeactivate, WindowResize;
        internal void RaiseSheet(bool activate, object sheet)
        {
            var handler = activate ? SheetActivate : SheetDeactivate;
            if (handler != null) handler(sheet);
        }
        internal void RaiseWindow(AppEvents_WindowEventHandler handler, Workbook book)
        {
            if (handler != null) handler(book, book.Window);
        }
        internal void RaiseWindowActivate(Workbook book, bool activate) { RaiseWindow(activate ? WindowActivate : WindowDeactivate, book); }
        internal void RaiseWindowResize(Workbook book) { RaiseWindow(WindowResize, book); }

        /// <summary>Excel's main window (class XLMAIN) with its desk area (class XLDESK).</summary>
        public XlWindow MainWindow
        {
            get
            {
                if (mainWindow == null)
                {
                    mainWindow = new XlWindow("XLMAIN") { Text = "Microsoft Excel", ClientSize = new Size(640, 200) };
                    mainWindow.Controls.Add(new XlDesk { Dock = DockStyle.Fill });
                }
                return mainWindow;
            }
        }

        private class XlDesk : Panel { }

        /// <summary>Parses an address in the current reference style, optionally with a
        /// "[Book]Sheet!" or "Sheet!" prefix; a bad address throws a COMException.</summary>
        public Range get_Range(string address)
        {
            var m = Regex.Match(address ?? "", @"^\s*(?:'?(?:\[(?<book>[^\]]+)\])?(?<sheet>[^'!]+)'?!)?(?<areas>[^!]+)$");
            if (!m.Success) throw new COMException("The reference is not valid: " + address);
            Workbook book = m.Groups["book"].Success ? Workbooks.Find(m.Groups["book"].Value) : ActiveWorkbook;
            Worksheet sheet = book == null ? null : m.Groups["sheet"].Success ? book.Worksheets.Find(m.Groups["sheet"].Value) : book.ActiveSheet as Worksheet;
            if (sheet == null) throw new COMException("The reference is not valid: " + address);
            string cell = ReferenceStyle == XlReferenceStyle.xlA1 ? @"\$?(?<c>[A-Za-z]{1,3})\$?(?<r>\d+)" : @"[Rr](?<r>\d+)[Cc](?<c>\d+)";
            var areas = new List<Rect>();
            foreach (string part in m.Groups["areas"].Value.Split(','))
            {
                var a = Regex.Match(part.Trim(), "^" + cell.Replace("<r>", "<r1>").Replace("<c>", "<c1>") + "(?::" + cell.Replace("<r>", "<r2>").Replace("<c>", "<c2>") + ")?$");
                if (!a.Success) throw new COMException("The reference is not valid: " + address);
                int r1 = int.Parse(a.Groups["r1"].Value), c1 = ColumnNumber(a.Groups["c1"].Value);
                int r2 = a.Groups["r2"].Success ? int.Parse(a.Groups["r2"].Value) : r1, c2 = a.Groups["c2"].Success ? ColumnNumber(a.Groups["c2"].Value) : c1;
                if (Math.Min(r1, r2) < 1 || Math.Min(c1, c2) < 1 || Math.Max(r1, r2) > Worksheet.MaxRows || Math.Max(c1, c2) > Worksheet.MaxColumns)
                    throw new COMException("The reference is not valid: " + address);
                areas.Add(new Rect(Math.Min(r1, r2), Math.Min(c1, c2), Math.Max(r1, r2), Math.Max(c1, c2)));
            }
            return new Range(sheet, areas);
        }

        private static int ColumnNumber(string column)
        {
            int n;
            if (int.TryParse(column, out n)) return n;
            return column.ToUpperInvariant().Aggregate(0, (acc, ch) => acc * 26 + (ch - 'A' + 1));
        }

        /// <summary>Application.InputBox; Type 8 asks for a range and returns it, or false on Cancel.</summary>
        public object InputBox(string Prompt, object Title, object Default, object Left, object Top, object HelpFile, object HelpContextID, object Type)
        {
            using (var box = new XlWindow("bosa_sdm_XL9") { Text = Title as string ?? "Input", FormBorderStyle = FormBorderStyle.FixedDialog, ClientSize = new Size(320, 110), ShowInTaskbar = false })
            {
                var label = new Label { Text = Prompt, Location = new Point(8, 8), Size = new Size(304, 40) };
                var text = new TextBox { Name = "Reference", Text = Default as string ?? "", Location = new Point(8, 50), Width = 304 };
                var ok = new Button { Text = "OK", Location = new Point(156, 78) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(236, 78) };
                object result = false;
                ok.Click += (s, e) =>
                {
                    if (Convert.ToInt32(Type) != 8) { result = text.Text; box.DialogResult = DialogResult.OK; return; }
                    try { result = get_Range(text.Text); box.DialogResult = DialogResult.OK; }
                    catch (COMException) { MessageBox.Show(box, "The reference that you typed is not valid.", "Microsoft Excel"); }
                };
                box.Controls.AddRange(new Control[] { label, text, ok, cancel });
                box.AcceptButton = ok;
                box.CancelButton = cancel;
                return box.ShowDialog() == DialogResult.OK ? result : false;
            }
        }
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application app;
        private readonly List<Workbook> books = new List<Workbook>();
        private int created;
        internal Workbooks(Application app) { this.app = app; }
        public int Count { get { return books.Count; } }
        public Workbook this[object Index]
        {
            // A name that matches no workbook gives null here, whereas Excel throws a
            // subscript-out-of-range error.
            get { return Index is string ? Find((string)Index) : books[Convert.ToInt32(Index) - 1]; }
        }
        internal Workbook Find(string name) { return books.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase)); }
        public IEnumerator GetEnumerator() { return books.GetEnumerator(); }

        /// <summary>A new workbook with SheetsInNewWorkbook sheets, made active. The stand-in has
        /// no template files, so a template name fails as a missing file does.</summary>
        public Workbook Add(object Template)
        {
            if (Template is string) throw new COMException("Template '" + Template + "' could not be found.");
            var book = new Workbook(app, "Book" + (++created));
            for (int i = 1; i <= app.SheetsInNewWorkbook; i++) book.Worksheets.AddSheet(null);
            books.Add(book);
            book.Activate();
            return book;
        }

        internal void Remove(Workbook book) { books.Remove(book); }
    }

    public class Workbook : _Workbook
    {
        internal Workbook(Application app, string name)
        {
            Application = app;
            Name = name;
            Worksheets = new Sheets(this);
            Window = new Window(this);
        }
        public Application Application { get; private set; }
        public string Name { get; private set; }
        public Sheets Worksheets { get; private set; }
        public Window Window { get; private set; }
        public bool MultiUserEditing { get; set; }
        public object ActiveSheet { get; internal set; }

        public void Activate()
        {
            Workbook old = Application.ActiveWorkbook;
            if (old == this) return;
            if (old != null) Application.RaiseWindowActivate(old, false);
            Application.ActiveWorkbook = this;
            Application.RaiseWindowActivate(this, true);
        }

        /// <summary>
        /// Closes without asking about or saving changes, whereas Excel prompts about unsaved
        /// changes unless SaveChanges is passed; this stub takes no arguments at all.
        /// </summary>
        public void Close()
        {
            if (Application.ActiveWorkbook == this) Application.RaiseWindowActivate(this, false);
            Application.Workbooks.Remove(this);
            if (Application.ActiveWorkbook != this) return;
            Application.ActiveWorkbook = null;
            if (Application.Workbooks.Count > 0) Application.Workbooks[Application.Workbooks.Count].Activate();
        }

        internal void ActivateSheet(object sheet)
        {
            if (Application.ActiveWorkbook != this) Activate();
            object old = ActiveSheet;
            if (old == sheet) return;
            ActiveSheet = sheet;
            Window.selected = new List<Worksheet>();
            if (sheet is Worksheet) Window.selected.Add((Worksheet)sheet);
            if (old != null) Application.RaiseSheet(false, old);
            Application.RaiseSheet(true, sheet);
        }
    }

    public class Window
    {
        private readonly Workbook book;
        private XlWindowState state = XlWindowState.xlMaximized;
        internal List<Worksheet> selected = new List<Worksheet>();
        internal Window(Workbook book) { this.book = book; }
        public object ActiveSheet { get { return book.ActiveSheet; } }
        public Sheets SelectedSheets { get { return new Sheets(book, selected); } }
        public XlWindowState WindowState
        {
            get { return state; }
            set { state = value; book.Application.RaiseWindowResize(book); }
        }
        public void Activate() { book.Activate(); }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook book;
        private readonly List<Worksheet> sheets;
        internal Sheets(Workbook book, List<Worksheet> sheets = null) { this.book = book; this.sheets = sheets ?? new List<Worksheet>(); }
        public int Count { get { return sheets.Count; } }
        public object get_Item(object Index)
        {
            // An unknown sheet name gives null here, whereas Excel throws a subscript-out-of-range
            // error.
            return Index is string ? Find((string)Index) : sheets[Convert.ToInt32(Index) - 1];
        }
        internal Worksheet Find(string name) { return sheets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        public IEnumerator GetEnumerator() { return sheets.GetEnumerator(); }

        /// <summary>Adds a sheet before Before, after After, or before the active sheet, and activates it.</summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            // Count and Type are ignored, so one worksheet is always added, whereas Excel adds
            // Count sheets of the given type.
            int index = sheets.IndexOf(After as Worksheet) + 1;
            if (index == 0) index = Math.Max(0, sheets.IndexOf((Before as Worksheet) ?? (book.ActiveSheet as Worksheet)));
            Worksheet sheet = AddSheet(index);
            sheet.Activate();
            return sheet;
        }

        internal Worksheet AddSheet(int? index)
        {
            int n = sheets.Count + 1;
            while (Find("Sheet" + n) != null) n++;
            var sheet = new Worksheet(book, "Sheet" + n);
            sheets.Insert(index ?? sheets.Count, sheet);
            if (book.ActiveSheet == null) { book.ActiveSheet = sheet; book.Window.selected.Add(sheet); }
            return sheet;
        }
    }

    /// <summary>A chart sheet: a sheet that is not a worksheet.</summary>
    public class Chart
    {
        private readonly Workbook book;
        public Chart(Workbook book, string name) { this.book = book; Name = name; }
        public string Name { get; set; }
        public void Activate() { book.ActivateSheet(this); }
    }

    internal struct Rect
    {
        public int R1, C1, R2, C2;
        public Rect(int r1, int c1, int r2, int c2) { R1 = r1; C1 = c1; R2 = r2; C2 = c2; }
        public int Rows { get { return R2 - R1 + 1; } }
        public int Columns { get { return C2 - C1 + 1; } }
    }

    public class Worksheet
    {
        public const int MaxRows = 1048576, MaxColumns = 16384;
        private string name;
        internal readonly Dictionary<long, object> values = new Dictionary<long, object>();
        internal readonly HashSet<int> hiddenRows = new HashSet<int>();
        internal readonly Dictionary<int, double> columnWidths = new Dictionary<int, double>();

        internal Worksheet(Workbook book, string name) { Parent = book; this.name = name; ListObjects = new List<ListObject>(); Selection = new Range(this, new Rect(1, 1, 1, 1)); }
        public object Parent { get; private set; }
        private Workbook Book { get { return (Workbook)Parent; } }
        public bool ProtectContents { get; set; }
        public bool TransitionExpEval { get; set; }
        public List<ListObject> ListObjects { get; private set; }
        public Range Selection { get; internal set; }
        public Range Cells { get { return new Range(this, new Rect(1, 1, MaxRows, MaxColumns)); } }
        public Range UsedRange
        {
            get
            {
                var used = UsedCells().ToList();
                if (used.Count == 0) return new Range(this, new Rect(1, 1, 1, 1));
                return new Range(this, new Rect(used.Min(k => k.Key), used.Min(k => k.Value), used.Max(k => k.Key), used.Max(k => k.Value)));
            }
        }

        /// <summary>Excel's rules: 1 to 31 characters, none of : \ / ? * [ ], unique in the workbook.</summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (string.IsNullOrEmpty(value) || value.Length > 31 || value.IndexOfAny(":\\/?*[]".ToCharArray()) >= 0)
                    throw new COMException("That name is not valid for a sheet: " + value);
                Worksheet other = Book.Worksheets.Find(value);
                if (other != null && other != this)
                    throw new COMException("That name is already taken: " + value);
                name = value;
            }
        }

        public void Activate() { Book.ActivateSheet(this); }

        /// <summary>Selects the sheet; with Replace false it is grouped with the sheets already selected.</summary>
        public void Select(bool Replace = true)
        {
            if (Replace) { Activate(); Book.Window.selected = new List<Worksheet> { this }; }
            else if (!Book.Window.selected.Contains(this)) Book.Window.selected.Add(this);
        }

        internal static long Key(int row, int column) { return (long)row * (MaxColumns + 1) + column; }
        internal object Get(int row, int column)
        {
            object v;
            return values.TryGetValue(Key(row, column), out v) ? v : null;
        }
        internal void Set(int row, int column, object value)
        {
            if (value == null || (value is string && (string)value == "")) values.Remove(Key(row, column));
            else values[Key(row, column)] = value;
        }
        internal IEnumerable<KeyValuePair<int, int>> UsedCells()
        {
            return values.Keys.Select(k => new KeyValuePair<int, int>((int)(k / (MaxColumns + 1)), (int)(k % (MaxColumns + 1))));
        }
    }

    /// <summary>A table (ListObject) that a worksheet keeps.</summary>
    public class ListObject
    {
        public ListObject(Range range, bool showHeaders) { Range = range; ShowHeaders = showHeaders; }
        public Range Range { get; private set; }
        public bool ShowHeaders { get; set; }
        public int ListRowsCount { get { return Range.Rows.Count - (ShowHeaders ? 1 : 0); } }
    }

    public class Areas : IEnumerable
    {
        private readonly Range owner;
        internal Areas(Range owner) { this.owner = owner; }
        public int Count { get { return owner.areas.Count; } }
        public Range this[int index] { get { return new Range(owner.Worksheet, owner.areas[index - 1]); } }
        public IEnumerator GetEnumerator() { return owner.areas.Select(a => new Range(owner.Worksheet, a)).GetEnumerator(); }
    }

    /// <summary>Holds an indexed property such as Offset[row, column].</summary>
    public class RangeIndexer
    {
        private readonly Func<int, int, Range> get;
        internal RangeIndexer(Func<int, int, Range> get) { this.get = get; }
        public Range this[object a, object b]
        {
            get { return get(a == null || a == Type.Missing ? 0 : Convert.ToInt32(a), b == null || b == Type.Missing ? 0 : Convert.ToInt32(b)); }
        }
    }

    public class Range : IEnumerable
    {
        internal enum Kind { Cells, Rows, Columns }
        internal readonly List<Rect> areas;
        private readonly Kind kind;

        internal Range(Worksheet sheet, Rect area) : this(sheet, new List<Rect> { area }) { }
        internal Range(Worksheet sheet, List<Rect> areas, Kind kind = Kind.Cells)
        {
            Worksheet = sheet;
            this.areas = areas;
            this.kind = kind;
        }

        private Rect First { get { return areas[0]; } }
        public Worksheet Worksheet { get; private set; }
        public Application Application { get { return ((Workbook)Worksheet.Parent).Application; } }
        public int Row { get { return First.R1; } }
        public int Column { get { return First.C1; } }
        public Range Cells { get { return new Range(Worksheet, areas); } }
        public Range Rows { get { return new Range(Worksheet, areas, Kind.Rows); } }
        public Range Columns { get { return new Range(Worksheet, areas, Kind.Columns); } }
        public Areas Areas { get { return new Areas(this); } }
        public Range EntireRow { get { return new Range(Worksheet, areas.Select(a => new Rect(a.R1, 1, a.R2, Worksheet.MaxColumns)).ToList()); } }

        /// <summary>Cells count every area; Rows and Columns count those of the first area, as Excel does.</summary>
        public int Count
        {
            get { return kind == Kind.Rows ? First.Rows : kind == Kind.Columns ? First.Columns : areas.Sum(a => a.Rows * a.Columns); }
        }

        public object this[object row, object column]
        {
            get
            {
                // Row and column must convert to numbers here; Excel also accepts a column letter
                // such as "B", which Convert.ToInt32 rejects with a FormatException.
                int r = First.R1 + Convert.ToInt32(row) - 1, c = First.C1 + Convert.ToInt32(column) - 1;
                return new Range(Worksheet, new Rect(r, c, r, c));
            }
        }

        public RangeIndexer Offset { get { return new RangeIndexer((r, c) => Shift(r, c)); } }
        public RangeIndexer Resize
        {
            // RangeIndexer turns an omitted size into 0, so Resize[2, Type.Missing] gives C2 = C1
            // - 1, whereas Excel keeps the range's current column count when that size is omitted.
            get { return new RangeIndexer((r, c) => new Range(Worksheet, new Rect(First.R1, First.C1, First.R1 + r - 1, First.C1 + c - 1))); }
        }
        private Range Shift(int rows, int columns)
        {
            var moved = areas.Select(a => new Rect(a.R1 + rows, a.C1 + columns, a.R2 + rows, a.C2 + columns)).ToList();
            if (moved.Any(a => a.R1 < 1 || a.C1 < 1 || a.R2 > Worksheet.MaxRows || a.C2 > Worksheet.MaxColumns))
                throw new COMException("Application-defined or object-defined error.");
            return new Range(Worksheet, moved);
        }

        /// <summary>A multi-cell read gives a 1-based array of the first area; a write takes any-based arrays.</summary>
        public object Value2
        {
            get
            {
                Rect a = First;
                if (a.Rows == 1 && a.Columns == 1) return Worksheet.Get(a.R1, a.C1);
                var result = (object[,])Array.CreateInstance(typeof(object), new[] { a.Rows, a.Columns }, new[] { 1, 1 });
                for (int r = 0; r < a.Rows; r++)
                    for (int c = 0; c < a.Columns; c++)
                        result[r + 1, c + 1] = Worksheet.Get(a.R1 + r, a.C1 + c);
                return result;
            }
            set
            {
                var array = value as object[,];
                foreach (Rect a in areas)
                    for (int r = 0; r < a.Rows; r++)
                        for (int c = 0; c < a.Columns; c++)
                        {
                            object v = value;
                            if (array != null)
                                v = r <= array.GetUpperBound(0) - array.GetLowerBound(0) && c <= array.GetUpperBound(1) - array.GetLowerBound(1)
                                    ? array[array.GetLowerBound(0) + r, array.GetLowerBound(1) + c] : "#N/A";
                            Worksheet.Set(a.R1 + r, a.C1 + c, v);
                        }
            }
        }

        public object Hidden
        {
            get { return areas.All(a => Enumerable.Range(a.R1, a.Rows).All(Worksheet.hiddenRows.Contains)); }
            // Hides the rows of each area whatever its columns, whereas Excel raises an error when
            // the range does not span entire rows or columns.
            set
            {
                foreach (Rect a in areas)
                    for (int r = a.R1; r <= a.R2; r++)
                        if ((bool)value) Worksheet.hiddenRows.Add(r); else Worksheet.hiddenRows.Remove(r);
            }
        }

        /// <summary>The stand-in does not merge cells.</summary>
        public object MergeCells { get { return false; } }

        public ListObject ListObject
        {
            get { return Worksheet.ListObjects.FirstOrDefault(l => l.Range.Contains(First.R1, First.C1)); }
        }

        internal bool Contains(int row, int column)
        {
            return areas.Any(a => row >= a.R1 && row <= a.R2 && column >= a.C1 && column <= a.C2);
        }

        /// <summary>The stand-in's rule: a table's header row counts; otherwise the first row is a
        /// header when all its cells hold text and the row under it does not.</summary>
        public int ListHeaderRows
        {
            get
            {
                ListObject list = ListObject;
                if (list != null) return list.ShowHeaders ? 1 : 0;
                Rect a = First;
                if (a.Rows < 2) return 0;
                Func<int, bool> allText = row => Enumerable.Range(a.C1, a.Columns).All(c => Worksheet.Get(row, c) is string);
                return allText(a.R1) && !allText(a.R1 + 1) ? 1 : 0;
            }
        }

        /// <summary>The block of non-empty cells around the first cell.</summary>
        public Range CurrentRegion
        {
            get
            {
                Rect a = new Rect(First.R1, First.C1, First.R1, First.C1);
                bool grown = true;
                while (grown)
                {
                    grown = false;
                    int r1 = Math.Max(1, a.R1 - 1), c1 = Math.Max(1, a.C1 - 1), r2 = Math.Min(Worksheet.MaxRows, a.R2 + 1), c2 = Math.Min(Worksheet.MaxColumns, a.C2 + 1);
                    foreach (var cell in Worksheet.UsedCells())
                    {
                        int r = cell.Key, c = cell.Value;
                        if (r < r1 || r > r2 || c < c1 || c > c2 || (r >= a.R1 && r <= a.R2 && c >= a.C1 && c <= a.C2)) continue;
                        a = new Rect(Math.Min(a.R1, r), Math.Min(a.C1, c), Math.Max(a.R2, r), Math.Max(a.C2, c));
                        grown = true;
                    }
                }
                return new Range(Worksheet, a);
            }
        }

        /// <summary>Only xlCellTypeVisible: the areas split around hidden rows.</summary>
        public Range SpecialCells(XlCellType Type, object Value)
        {
            var visible = new List<Rect>();
            foreach (Rect a in areas)
            {
                int start = 0;
                for (int r = a.R1; r <= a.R2 + 1; r++)
                {
                    bool shown = r <= a.R2 && !Worksheet.hiddenRows.Contains(r);
                    if (shown && start == 0) start = r;
                    if (!shown && start != 0) { visible.Add(new Rect(start, a.C1, r - 1, a.C2)); start = 0; }
                }
            }
            if (visible.Count == 0) throw new COMException("No cells were found.");
            return new Range(Worksheet, visible);
        }

        public object Select()
        {
            if (Application.ActiveSheet != Worksheet) throw new COMException("Select method of Range class failed");
            Worksheet.Selection = this;
            return true;
        }

        public object AutoFit()
        {
            foreach (Rect a in areas)
                for (int c = a.C1; c <= a.C2; c++)
                {
                    int column = c;
                    var texts = Worksheet.UsedCells().Where(k => k.Value == column).Select(k => Convert.ToString(Worksheet.Get(k.Key, k.Value), CultureInfo.CurrentCulture));
                    // The width is estimated from the character count of each used cell in the
                    // column plus 0.71, with 8.43 for an empty column, whereas Excel measures the
                    // rendered text in the column's font.
                    Worksheet.columnWidths[c] = texts.Select(t => t.Length + 0.71).DefaultIfEmpty(8.43).Max();
                }
            return true;
        }

        public double ColumnWidth
        {
            // Reports only the first column's width, whereas Excel returns null when the columns
            // of the range differ in width.
            get { double w; return Worksheet.columnWidths.TryGetValue(Column, out w) ? w : 8.43; }
        }

        public string get_AddressLocal(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle, object External = null, object RelativeTo = null)
        {
            bool rowAbs = !(RowAbsolute is bool) || (bool)RowAbsolute, colAbs = !(ColumnAbsolute is bool) || (bool)ColumnAbsolute;
            // RelativeTo is ignored, and relative R1C1 offsets are counted from row 1 and column
            // 1, so row 5 gives R[4]; Excel counts them from the RelativeTo cell.
            Func<int, int, string> cell = (r, c) => ReferenceStyle == XlReferenceStyle.xlA1
                ? (colAbs ? "$" : "") + ColumnName(c) + (rowAbs ? "$" : "") + r
                : "R" + (rowAbs ? r.ToString() : "[" + (r - 1) + "]") + "C" + (colAbs ? c.ToString() : "[" + (c - 1) + "]");
            string address = string.Join(",", areas.Select(a => a.Rows == 1 && a.Columns == 1 ? cell(a.R1, a.C1) : cell(a.R1, a.C1) + ":" + cell(a.R2, a.C2)));
            if (External is bool && (bool)External)
            {
                string prefix = "[" + ((Workbook)Worksheet.Parent).Name + "]" + Worksheet.Name;
                address = (prefix.Contains(" ") ? "'" + prefix + "'" : prefix) + "!" + address;
            }
            return address;
        }

        internal static string ColumnName(int column)
        {
            string name = "";
            for (; column > 0; column = (column - 1) / 26) name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (Rect a in areas)
            {
                if (kind == Kind.Rows)
                    for (int r = a.R1; r <= a.R2; r++) yield return new Range(Worksheet, new Rect(r, a.C1, r, a.C2));
                else if (kind == Kind.Columns)
                    for (int c = a.C1; c <= a.C2; c++) yield return new Range(Worksheet, new Rect(a.R1, c, a.R2, c));
                else
                    for (int r = a.R1; r <= a.R2; r++)
                        for (int c = a.C1; c <= a.C2; c++) yield return new Range(Worksheet, new Rect(r, c, r, c));
            }
        }
    }
}

namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID { msoLanguageIDInstall = 1, msoLanguageIDUI = 2, msoLanguageIDHelp = 3 }

    public class LanguageSettings
    {
        private readonly System.Collections.Generic.Dictionary<MsoAppLanguageID, int> ids = new System.Collections.Generic.Dictionary<MsoAppLanguageID, int>();
        internal LanguageSettings(int lcid)
        {
            // Install, UI and help languages all take the current culture's LCID, whereas Office
            // reports its own language settings for each.
            foreach (MsoAppLanguageID id in System.Enum.GetValues(typeof(MsoAppLanguageID))) ids[id] = lcid;
        }
        public int get_LanguageID(MsoAppLanguageID id) { return ids[id]; }
    }

    /// <summary>Office command bars; the stand-in's Excel has none of its own.</summary>
    public class CommandBars
    {
        private readonly System.Collections.Generic.Dictionary<string, CommandBar> bars = new System.Collections.Generic.Dictionary<string, CommandBar>();
        public CommandBar this[object index]
        {
            get { CommandBar bar; return bars.TryGetValue(System.Convert.ToString(index), out bar) ? bar : null; }
        }
    }

    public interface CommandBar
    {
        CommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive);
    }

    public interface CommandBarControl
    {
        string Tag { get; }
        void Delete();
    }

    public interface CommandBarControls
    {
        CommandBarControl this[object index] { get; }
    }

    public interface CommandBarPopup : CommandBarControl
    {
        CommandBarControls Controls { get; }
    }
}
