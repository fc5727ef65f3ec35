/*
 * Tests for the extraction that the wizard's Finish starts: grouping by a column or one block per
 * row, each to one sheet or to many, and the options on the result page. Apart from three tests
 * that first change the data, each test fills the sheet with PutTable and runs Extract, passing
 * handlers for the columns, mode and result pages. It then compares the result sheets as
 * tab-separated text, where tabs divide the cells in a row and newlines divide the rows. The table
 * the outputs reflect is Name, Dept, City and Age for Alice, Bob, Carol and Dan, with Carol's City
 * left empty. Each record comes out as a column beside the header labels.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using AdxRexThread;
using DevExpress.XtraEditors;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using static XLExtractRows.Tests.Dialogs;

namespace XLExtractRows.Tests
{
    /// <summary>Finish: the four modes and their options, sheet names, filtered rows, Stop, the licence re-check.</summary>
    public class ExtractionTests
    {
        /// <summary>
        /// The column index counts from the first column, so 1 picks Dept. The second setting
        /// chooses one result sheet per key or all keys on one sheet.
        /// </summary>
        private static Action<Form> GroupBy(int column, bool multipleSheets)
        {
            return f =>
            {
                f.Find<ComboBoxEdit>("comboGroup").SelectedIndex = column;
                f.Find<CheckEdit>(multipleSheets ? "chLevel2_GroupMulti" : "chLevel2_GroupOne").Checked = true;
            };
        }

        private static Action<Form> EachRow(bool multipleSheets)
        {
            return f =>
            {
                // The first check chooses one block per row instead of grouping; the second
                // chooses many sheets or one.
                f.Find<CheckEdit>("chLevel1_Row").Checked = true;
                f.Find<CheckEdit>(multipleSheets ? "chLevel2_RowMulti" : "chLevel2_RowOne").Checked = true;
            };
        }

        [Fact]
        public void GroupedToOneSheetPerKeyInANewWorkbookThatIsActivated()
        {
            using (var host = new Host())
            {
                host.PutTable();
                host.Select("B3");
                // The selection on the source sheet is B3 beforehand and is asserted unchanged
                // afterwards.
                Extract(host, mode: GroupBy(1, true));
                // IT is listed before Sales even though Alice's Sales row comes first, so the
                // groups are not in order of first appearance.
                Assert.Equal(new[] { "IT", "Sales" }, host.SheetNames(2));
                Assert.Equal("Name\tBob\tDan\nDept\tIT\tIT\nCity\tBerlin\tRome\nAge\t41\t52", Host.Tsv(host.SheetOf(2, "IT")));
                // Carol has no City, so the City row ends with an empty cell.
                Assert.Equal("Name\tAlice\tCarol\nDept\tSales\tSales\nCity\tParis\t\nAge\t34\t29", Host.Tsv(host.SheetOf(2, "Sales")));
                // AutoFit is on by default and widens the Bob column past the standard width.
                Assert.True(((Excel.Range)host.SheetOf(2, "IT").Cells[1, 2]).ColumnWidth > 6);
                Assert.Equal("$B$3", host.Sheet.Selection.get_AddressLocal(true, true, Excel.XlReferenceStyle.xlA1));
                host.Book.Activate();
                // The source book is activated, but after the message pump runs the new result
                // book, Book2, is the active one.
                Pump();
                Assert.Equal("Book2", host.Excel.ActiveWorkbook.Name);
            }
        }

        [Fact]
        public void GroupedToOneSheetStacksTheGroups()
        {
            using (var host = new Host())
            {
                host.PutTable();
                Extract(host, mode: GroupBy(1, false), result: f => f.Find<CheckEdit>("checkAutoFit").Checked = false);
                Assert.Equal(new[] { "Dept - Extracted Rows" }, host.SheetNames(2));
                // The two groups are stacked on one sheet named after the key column, with an
                // empty row between them.
                Assert.Equal("Name\tBob\tDan\nDept\tIT\tIT\nCity\tBerlin\tRome\nAge\t41\t52\n\t\t\n" +
                             "Name\tAlice\tCarol\nDept\tSales\tSales\nCity\tParis\t\nAge\t34\t29", Host.Tsv(host.SheetOf(2, 1)));
                // With AutoFit unchecked the column keeps Excel's default width of 8.43.
                Assert.Equal(8.43, ((Excel.Range)host.SheetOf(2, 1).Cells[1, 2]).ColumnWidth);
            }
        }

        [Fact]
        public void EachRowToSheetsNamedByAColumnNumbersClashesAndSkipsEmptyCells()
        {
            using (var host = new Host())
            {
                host.PutTable();
                Extract(host, mode: EachRow(true), result: f =>
                {
                    Assert.True(f.Find<ComboBoxEdit>("comboName").Visible);
                    // The name column is offered only for many sheets. Index 1 names each sheet
                    // after its Dept value, so the repeated keys get a 2 suffix. Skipping empty
                    // cells drops Carol's City row.
                    f.Find<ComboBoxEdit>("comboName").SelectedIndex = 1;
                    f.Find<CheckEdit>("checkSkipEmpty").Checked = true;
                });
                Assert.Equal(new[] { "Sales", "IT", "Sales2", "IT2" }, host.SheetNames(2));
                Assert.Equal("Name\tCarol\nDept\tSales\nAge\t29", Host.Tsv(host.SheetOf(2, "Sales2")));
                Assert.Equal("Name\tBob\nDept\tIT\nCity\tBerlin\nAge\t41", Host.Tsv(host.SheetOf(2, "IT")));
                Pump();
                host.Book.Activate();
                // The second run first restores the source book as active. It unticks the third
                // column, City, and writes to a third workbook. One-sheet mode separates the cards
                // with an empty row.
                Extract(host, columns: f => ClickCell(f.Find<DevExpress.XtraTreeList.TreeList>("tblDisplayColumns"), 2), mode: EachRow(false),
                    result: f => f.Find<CheckEdit>("checkSkipEmpty").Checked = true);
                Assert.Equal("Name\tAlice\nDept\tSales\nAge\t34\n\t\nName\tBob\nDept\tIT\nAge\t41\n\t\nName\tCarol\nDept\tSales\nAge\t29\n\t\nName\tDan\nDept\tIT\nAge\t52",
                             Host.Tsv(host.SheetOf(3, 1)));
            }
        }

        [Fact]
        public void EachRowToOneSheetOfTheCurrentWorkbookWithoutNames()
        {
            using (var host = new Host())
            {
                host.PutTable();
                Extract(host, mode: EachRow(false), result: f =>
                {
                    // In one-sheet mode no name column is offered. The current workbook gets an
                    // Extracted Rows sheet after Sheet1.
                    Assert.False(f.Find<ComboBoxEdit>("comboName").Visible);
                    f.Find<CheckEdit>("chDestBookCurrent").Checked = true;
                    f.Find<CheckEdit>("checkShowHeaders").Checked = false;
                });
                Assert.Equal(1, host.Excel.Workbooks.Count);
                Assert.Equal(new[] { "Sheet1", "Extracted Rows" }, host.SheetNames(1));
                // Without headers only the values remain. Carol's empty City is kept as an empty
                // line because skipping empty cells is off.
                Assert.Equal("Alice\nSales\nParis\n34\n\nBob\nIT\nBerlin\n41\n\nCarol\nSales\n\n29\n\nDan\nIT\nRome\n52", Host.Tsv(host.SheetOf(1, 2)));
            }
        }

        [Fact]
        public void FilteredOutRowsAreLeftOut()
        {
            using (var host = new Host())
            {
                host.PutTable();
                // Hiding Bob's row brings up the filtered-only option, and the IT sheet then holds
                // only Dan.
                host.Excel.get_Range("A3").EntireRow.Hidden = true;
                Extract(host, columns: f => Assert.True(f.Find<GroupControl>("ProcessFilteredOnlyPanel").Visible), mode: GroupBy(1, true));
                Assert.Equal("Name\tDan\nDept\tIT\nCity\tRome\nAge\t52", Host.Tsv(host.SheetOf(2, "IT")));
                Assert.Equal("Name\tAlice\tCarol\nDept\tSales\tSales\nCity\tParis\t\nAge\t34\t29", Host.Tsv(host.SheetOf(2, "Sales")));
                Pump();
                host.Book.Activate();
                // A Town column with two numbers is added, row 2 is hidden and F1 is selected.
                // After two Next presses the first entry in the columns list is expected to be
                // Town.
                host.Excel.get_Range("F1:F3").Value2 = new object[,] { { "Town" }, { 1.0 }, { 2.0 } };
                host.Excel.get_Range("A2").EntireRow.Hidden = true;
                host.Select("F1");
                Run(() => host.RibbonButton.PerformClick(), On("Wizard", f =>
                {
                    f.Press("btnNext");
                    f.Press("btnNext");
                    Assert.Equal("Town", (string)f.Find<DevExpress.XtraTreeList.TreeList>("tblDisplayColumns").Rows[0].Cells[1].Value);
                    f.Close();
                }));
            }
        }

        [Fact]
        public void SheetNamesAreCleanedShortenedAndEmptyKeysNamedEmpty()
        {
            using (var host = new Host())
            {
                host.Excel.get_Range("A1:B4").Value2 = new object[,]
                {
                    { "Key", "Value" },
                    { " a:b/c [d] ", 1.0 },
                    { null, 2.0 },
                    { "A key that is much longer than a sheet name", 3.0 },
                };
                Extract(host, mode: EachRow(true), result: f => f.Find<ComboBoxEdit>("comboName").SelectedIndex = 0);
                // The colon, slash and brackets become spaces, and the spaces at each end are
                // trimmed. This turns " a:b/c [d] " into "a b c  d". The empty key is named Empty,
                // and the long key is cut to 27 characters plus "..", which makes 29.
                Assert.Equal(new[] { "a b c  d", "Empty", "A key that is much longer t.." }, host.SheetNames(2));
            }
        }

        [Fact]
        public void StopEndsTheRunEarly()
        {
            using (var host = new Host())
            {
                // One header row is followed by 60 data rows, Row 1 to Row 60.
                var rows = new object[61, 2];
                rows[0, 0] = "Name"; rows[0, 1] = "Number";
                for (int i = 1; i <= 60; i++) { rows[i, 0] = "Row " + i; rows[i, 1] = (double)i; }
                host.Excel.get_Range("A1:B61").Value2 = rows;
                Extract(host, mode: EachRow(false), result: f =>
                {
                    // The timer fires from the message loop once the result page handler returns.
                    // It disposes itself before pressing Stop, so Stop is pressed only once.
                    var stop = new Timer { Interval = 1 };
                    stop.Tick += (s, e) => { stop.Dispose(); f.Find<Button>("btnStop").PerformClick(); };
                    stop.Start();
                });
                // Each card starts with a Name row. Between 1 and 59 cards means the run made
                // progress but was stopped before all 60.
                int cards = Host.Tsv(host.SheetOf(2, 1)).Split('\n').Count(line => line.StartsWith("Name\t"));
                Assert.InRange(cards, 1, 59);
            }
        }

        [Fact]
        public void FinishChecksTheTrialAgain()
        {
            using (var host = new Host())
            {
                host.PutTable();
                Run(() => host.RibbonButton.PerformClick(), On("Wizard", f =>
                {
                    // Four Next presses reach the last page. The trial is set to expired only
                    // then, so the check happens at Finish.
                    for (int page = 0; page < 4; page++) f.Press("btnNext");
                    RexThreadClass.TrialDaysLeft = 0;
                    f.Press("btnFinish");
                    Assert.Equal("tsFinish", f.Page());
                    // The wizard stays on its finish page, still showing the A1:D5 region of the
                    // table. No result workbook is created.
                    Assert.StartsWith("Region: '$A$1:$D$5'", f.Find<LabelControl>("lblSingleRangeKeyColumns").Text);
                    f.Close();
                }));
                Assert.Equal(1, host.Excel.Workbooks.Count);
            }
        }
    }
}
