// Stand-in for the add-in maker's shared utility library (AddinExpress.AddIns.Common, .Windows,
// .XL and AddinExpress.XL), written from the add-in's calls and working over the Excel stand-in.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AddinExpress.AddIns.Common.XL;
using AddinExpress.MSO;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.XL
{
    public static class ExcelVersion
    {
        public const int Excel2000 = 9, Excel2002 = 10, Excel2003 = 11, Excel2007 = 12, Excel2010 = 14, Excel2013 = 15;
    }
}

namespace AddinExpress.AddIns.Common
{
    public static class adxUtils
    {
        /// <summary>Releases a COM object; null and plain managed objects are left alone.</summary>
        public static void ReleaseComObject(object o)
        {
            if (o != null && Marshal.IsComObject(o)) Marshal.ReleaseComObject(o);
        }

        public static string GetAssemblyDirectory(Assembly assembly)
        {
            return Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath);
        }
    }

    public static class adxOfficeUtils
    {
        public static string GetNotSupportedVersionMessage(string productName, string productVersion)
        {
            return string.Format("{0} {1} requires Microsoft Excel 2007 or later.", productName, productVersion);
        }

        /// <summary>Excel 2007 and later are supported; an older one gets the message.</summary>
        public static bool CheckSupportedOfficeVersion(ADXAddinModule module, string productName, string message)
        {
            if (adxExcelUtils.Application.appVersion >= AddinExpress.XL.ExcelVersion.Excel2007) return true;
            MessageBoxHtml.Show(message, productName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return false;
        }
    }

    public static class adxSkinUtils
    {
        /// <summary>One skin of the add-in's skin assembly per Office colour scheme.</summary>
        public static string GetSkinName(OfficeColorScheme scheme)
        {
            switch (scheme)
            {
                case OfficeColorScheme.Silver: return "Ablebits_Silver";
                case OfficeColorScheme.Black: return "Ablebits_Black";
                default: return "Ablebits_Blue1";
            }
        }
    }

    /// <summary>A message box for the simple HTML the add-in writes: line breaks and links.</summary>
    public static class MessageBoxHtml
    {
        public static DialogResult Show(string html, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            string text = Regex.Replace(html, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<a\\s+href=\"([^\"]*)\"[^>]*>(.*?)</a>", "$2 ($1)", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]+>", "");
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }

    public static class adxHtmlHelp
    {
        public static void ShowHelp(string helpFile) { ShowHelp(helpFile, null); }

        /// <summary>Opens the help file at the topic with the system's viewer.</summary>
        public static void ShowHelp(string helpFile, string topic)
        {
            if (!File.Exists(helpFile))
            {
                MessageBox.Show("The help file was not found:\n" + helpFile, "Help", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            Process.Start(helpFile + (string.IsNullOrEmpty(topic) ? "" : "::" + topic));
        }
    }
}

namespace AddinExpress.AddIns.Common.Windows
{
    /// <summary>The Windows calls the wizard makes, answered over WinForms and the Excel stand-in's windows.</summary>
    public static class WinAPI
    {
        public struct RECT { public int Left, Top, Right, Bottom; }

        private static Control Find(IntPtr handle) { return handle == IntPtr.Zero ? null : Control.FromHandle(handle); }
        private static IntPtr HandleOf(Control control) { return control == null ? IntPtr.Zero : control.Handle; }

        /// <summary>
        /// For a window that is not an XlWindow, this stub gives the .NET type name of its control,
        /// and "" for a handle it cannot find; Windows gives the registered window class name and
        /// fails for an invalid handle.
        /// </summary>
        public static string GetClassName(IntPtr hWnd)
        {
            Control control = Find(hWnd);
            var window = control as Excel.XlWindow;
            return window != null ? window.ClassName : control == null ? "" : control.GetType().Name;
        }

        /// <summary>The active form; where no window manager reports one, the last form shown that is still visible.</summary>
        private static Form Foreground()
        {
            return Form.ActiveForm ?? Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
        }

        /// <summary>
        /// Only this process's forms can be returned here; Windows gives the foreground window of
        /// the whole desktop, which may belong to another program.
        /// </summary>
        public static IntPtr GetForegroundWindow() { return HandleOf(Foreground()); }
        /// <summary>
        /// Gives the same form as GetForegroundWindow; Windows gives the active window of the
        /// calling thread's message queue, which is null while another program is in the
        /// foreground.
        /// </summary>
        public static IntPtr GetActiveWindow() { return HandleOf(Foreground()); }

        public static IntPtr GetFocus()
        {
            Control control = Foreground();
            while (control is ContainerControl && ((ContainerControl)control).ActiveControl != null) control = ((ContainerControl)control).ActiveControl;
            return HandleOf(control);
        }

        /// <summary>
        /// The previous focus is returned even when the handle is not found; Windows returns null
        /// when the window handle is not valid.
        /// </summary>
        public static IntPtr SetFocus(IntPtr hWnd)
        {
            IntPtr old = GetFocus();
            Control control = Find(hWnd);
            if (control != null) control.Focus();
            return old;
        }

        /// <summary>Like Windows, a window disabled while a modal dialog runs is enabled again when that dialog closes.</summary>
        public static bool EnableWindow(IntPtr hWnd, bool enable)
        {
            Control control = Find(hWnd);
            if (control == null) return false;
            bool wasDisabled = !control.Enabled;
            control.Enabled = enable;
            Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f != control);
            if (!enable && modal != null) modal.FormClosed += (s, e) => control.Enabled = true;
            return wasDisabled;
        }

        /// <summary>
        /// The windowName argument is ignored and the class is matched against the child control's
        /// .NET type name; Windows compares the registered class name and, when a name is given,
        /// the window text. A zero parent gives zero here, while Windows then searches the
        /// top-level windows.
        /// </summary>
        public static IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, IntPtr windowName)
        {
            Control control = Find(parent);
            if (control == null) return IntPtr.Zero;
            var children = control.Controls.Cast<Control>().SkipWhile(c => childAfter != IntPtr.Zero && c.Handle != childAfter);
            Control found = children.FirstOrDefault(c => c.Handle != childAfter && string.Equals(c.GetType().Name, className, StringComparison.OrdinalIgnoreCase));
            return HandleOf(found);
        }

        public static bool GetWindowRect(IntPtr hWnd, out RECT rect)
        {
            rect = new RECT();
            Control control = Find(hWnd);
            if (control == null) return false;
            Rectangle r = control.Parent == null ? control.Bounds : control.Parent.RectangleToScreen(control.Bounds);
            rect.Left = r.Left; rect.Top = r.Top; rect.Right = r.Right; rect.Bottom = r.Bottom;
            return true;
        }

        /// <summary>
        /// Gives the current thread's culture, so it follows any culture the process sets; Windows
        /// gives the user's default locale whatever the thread's culture is.
        /// </summary>
        public static int GetUserDefaultLCID() { return CultureInfo.CurrentCulture.LCID; }
    }
}

namespace AddinExpress.AddIns.Common.XL
{
    public static class XlReleaseVersion
    {
        public const int xlrvExcel2007 = 12, xlrvExcel2010 = 14, xlrvExcel2013 = 15;
    }

    public class EAdxExcelAddinException : Exception
    {
        public EAdxExcelAddinException(string message) : base(message) { }
    }

    public class EAdxExcelAddinWarning : EAdxExcelAddinException
    {
        public EAdxExcelAddinWarning(string message) : base(message) { }
    }

    public class EAdxExcelAddinAbortException : Exception
    {
    }

    public class EAdxExcelUtilsException : EAdxExcelAddinException
    {
        public enum ExUtilsErrorCode { Unknown = 0, RangeIsNotValid = 3 }
        public EAdxExcelUtilsException(ExUtilsErrorCode code, string message) : base(message) { ErrorCode = (int)code; }
        public int ErrorCode { get; private set; }
    }

    public static class Log
    {
        public static void AddException(string where, string message)
        {
            Trace.WriteLine(where + ": " + message);
        }
    }

    /// <summary>Excel's application as the add-in reads it.</summary>
    public class adxExcelApplication
    {
        private readonly Excel.Application app;
        internal adxExcelApplication(Excel.Application app) { this.app = app; }
        public Excel._Application excelApp { get { return app; } }
        public int appVersion { get { return int.Parse(app.Version.Split('.')[0], CultureInfo.InvariantCulture); } }
        public CultureInfo excelCulture { get { return new CultureInfo(app.LanguageSettings.get_LanguageID(Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI)); } }
        public string ProductName { get { return "Microsoft Excel"; } }
        public string ProductVersion { get { return app.Version; } }
        public string ProductServicePack { get { return ""; } }
        public bool Is64bit { get { return Environment.Is64BitProcess; } }
        public IntPtr MainWindowHandle { get { return app.MainWindow.Handle; } }
        public object ActiveSheet { get { return app.ActiveSheet; } }
        public Excel.Workbook ActiveWorkbook { get { return app.ActiveWorkbook; } }
        public Excel.Window ActiveWindow { get { return app.ActiveWindow; } }
        public object Selection { get { return app.Selection; } }
        public Excel.Workbooks Workbooks { get { return app.Workbooks; } }
        public Excel.XlReferenceStyle ReferenceStyle { get { return app.ReferenceStyle; } }
        public Excel.XlMousePointer Cursor { set { app.Cursor = value; } }
        public bool ScreenUpdating { set { app.ScreenUpdating = value; } }
        public bool Interactive { get { return app.Interactive; } set { app.Interactive = value; } }
        public object InputBox(string Prompt, object Title, object Default, object Left, object Top, object HelpFile, object HelpContextID, object Type)
        {
            return app.InputBox(Prompt, Title, Default, Left, Top, HelpFile, HelpContextID, Type);
        }
    }

    public static class adxExcelUtils
    {
        public static adxExcelApplication Application { get; private set; }

        public static void Initialize(Excel._Application app)
        {
            Application = new adxExcelApplication((Excel.Application)app);
        }

        public static void ChangeFormOwner(Form form)
        {
            form.Owner = ((Excel.Application)Application.excelApp).MainWindow;
        }
    }

    public static class adxRangeUtils
    {
        public struct TExcelCellPos { public int Row, Column; }
        public struct TExcelRangePos { public TExcelCellPos TopLeft, BottomRight; }

        public static int CellsCount(Excel.Range range) { return range.Cells.Count; }
        public static int RowsCount(Excel.Range range) { return range.Rows.Count; }
        public static int ColumnsCount(Excel.Range range) { return range.Columns.Count; }
        public static bool IsSingleCellRange(Excel.Range range) { return CellsCount(range) == 1; }

        public static string ColumnNumberToName(int column)
        {
            string name = "";
            for (; column > 0; column = (column - 1) / 26) name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }

        public static TExcelRangePos GetRangePos(Excel.Range range)
        {
            var pos = new TExcelRangePos();
            pos.TopLeft.Row = range.Row;
            pos.TopLeft.Column = range.Column;
            pos.BottomRight.Row = range.Row + range.Rows.Count - 1;
            pos.BottomRight.Column = range.Column + range.Columns.Count - 1;
            return pos;
        }

        public static Excel.Range RangeByPos(Excel.Worksheet sheet, TExcelRangePos pos)
        {
            return ((Excel.Range)sheet.Cells[pos.TopLeft.Row, pos.TopLeft.Column]).Resize[pos.BottomRight.Row - pos.TopLeft.Row + 1, pos.BottomRight.Column - pos.TopLeft.Column + 1];
        }

        /// <summary>An address in the current reference style; a bad one is RangeIsNotValid.</summary>
        public static Excel.Range RangeByAddressLocal(this string address)
        {
            try
            {
                return ((Excel.Application)adxExcelUtils.Application.excelApp).get_Range(address);
            }
            catch (COMException e)
            {
                throw new EAdxExcelUtilsException(EAdxExcelUtilsException.ExUtilsErrorCode.RangeIsNotValid, e.Message);
            }
        }

        /// <summary>Activates the range's sheet, then selects the range.</summary>
        public static void RangeSelect(this Excel.Range range)
        {
            range.Worksheet.Activate();
            range.Select();
        }

        public static bool IsRangeFiltered(this Excel.Range range)
        {
            foreach (Excel.Range row in range.Rows)
                if ((bool)row.EntireRow.Hidden) return true;
            return false;
        }

        /// <summary>A single cell grows to its block of data; a larger range stays as it is.</summary>
        public static Excel.Range ExpandRange(Excel.Range range, bool flag)
        {
            return IsSingleCellRange(range) ? range.CurrentRegion : range;
        }

        /// <summary>The range trimmed to the rows and columns that hold data; null when none do.</summary>
        public static Excel.Range GetUsedDataRange(Excel.Range range)
        {
            int top = int.MaxValue, left = int.MaxValue, bottom = 0, right = 0;
            foreach (Excel.Range area in range.Areas)
            {
                object value = area.Value2;
                var values = value as object[,];
                for (int r = 1; r <= (values == null ? 1 : values.GetUpperBound(0)); r++)
                    for (int c = 1; c <= (values == null ? 1 : values.GetUpperBound(1)); c++)
                        if ((values == null ? value : values[r, c]) != null)
                        {
                            top = Math.Min(top, area.Row + r - 1); bottom = Math.Max(bottom, area.Row + r - 1);
                            left = Math.Min(left, area.Column + c - 1); right = Math.Max(right, area.Column + c - 1);
                        }
            }
            if (bottom == 0) return null;
            return ((Excel.Range)range.Worksheet.Cells[top, left]).Resize[bottom - top + 1, right - left + 1];
        }

        public static bool IsEmptyValuesRange(Excel.Range range) { return GetUsedDataRange(range) == null; }

        public static bool HasListObject(Excel.Range range) { return range.ListObject != null; }
        public static object GetListObject(Excel.Range range) { return range.ListObject; }

        /// <summary>The stand-in's Excel has no pivot tables.</summary>
        public static bool HasPivotTable(Excel.Range range) { return false; }
    }

    public static class adxListObjectUtils
    {
        public static Excel.Range Get_Range(object listObject) { return ((Excel.ListObject)listObject).Range; }
        public static int GetListRowsCount(object listObject) { return ((Excel.ListObject)listObject).ListRowsCount; }
        public static bool HasHeaderRow(object listObject) { return ((Excel.ListObject)listObject).ShowHeaders; }
    }

    public static class adxWorkbookUtils
    {
        public static bool IsShared(Excel.Workbook workbook) { return workbook.MultiUserEditing; }
    }

    public static class adxWorksheetUtils
    {
        public static bool IsWorksheet(object sheet) { return sheet is Excel.Worksheet; }
        public static void Activate(Excel.Workbook workbook) { workbook.Activate(); }
        public static void Activate(Excel.Worksheet sheet) { sheet.Activate(); }

        /// <summary>The stand-in's Excel keeps no Find options, so there is nothing to reset.</summary>
        public static void ResetFindOptions(Excel.Worksheet sheet) { }
    }

    public static class adxSkinXL
    {
        public static class MetroSkin
        {
            /// <summary>The metro look: flat white pages, the column panel kept at its place and width.</summary>
            public static void ApplyWizardAppearance(Form form, int left, int width)
            {
                form.BackColor = Color.White;
                foreach (Control control in form.Controls.Find("DisplayColumnsTablePanel", true))
                {
                    control.Left = left;
                    control.Width = width;
                }
            }
        }
    }
}
