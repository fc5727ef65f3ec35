// The start: Excel's part and no more. It creates the Excel stand-in, loads a CSV file into the
// active sheet, selects a cell, loads the add-in as Excel would and shows Excel's window with the
// add-in's buttons; when the window closes it prints every workbook's sheets as tab-separated text.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.AddIns.XLExtractRows;
using Excel = Microsoft.Office.Interop.Excel;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: Example.exe data.csv [cell]");
            return 2;
        }
        var excel = new Excel.Application();
        Excel.Workbook book = excel.Workbooks.Add(Type.Missing);
        string[][] lines = File.ReadAllLines(args[0]).Select(l => l.Split(',')).ToArray();
        var values = new object[lines.Length, lines.Max(l => l.Length)];
        for (int r = 0; r < lines.Length; r++)
            for (int c = 0; c < lines[r].Length; c++)
            {
                double number;
                values[r, c] = double.TryParse(lines[r][c], NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : lines[r][c];
            }
        var sheet = (Excel.Worksheet)book.ActiveSheet;
        ((Excel.Range)sheet.Cells[1, 1]).Resize[values.GetLength(0), values.GetLength(1)].Value2 = values;
        excel.get_Range(args.Length > 1 ? args[1] : "A1").Select();

        AddinModule.AddinRegister(typeof(AddinModule));
        var addin = new AddinModule();
        addin.Connect(excel);
        Application.Run(excel.MainWindow);
        addin.Disconnect();

        foreach (Excel.Workbook workbook in excel.Workbooks)
            foreach (Excel.Worksheet worksheet in workbook.Worksheets)
            {
                Console.WriteLine("== {0} / {1}", workbook.Name, worksheet.Name);
                Excel.Range used = worksheet.UsedRange;
                for (int r = 1; r < used.Row + used.Rows.Count; r++)
                    Console.WriteLine(string.Join("\t", Enumerable.Range(1, used.Column + used.Columns.Count - 1)
                        .Select(c => Convert.ToString(((Excel.Range)worksheet.Cells[r, c]).Value2, CultureInfo.InvariantCulture))));
            }
        return 0;
    }
}
