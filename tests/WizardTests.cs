/*
 * Opens the add-in's wizard from the ribbon button and checks the pages that come before
 * extraction: the trial and version labels on the welcome page, how the range page proposes, picks
 * and rejects ranges, how a table's header is fixed, ticks and header detection in the column
 * list, which choices are saved and brought back, and the footer toolbar's dialogs. Each test
 * builds a Host, fills the sheet and runs its checks as Dialogs steps on each modal form that
 * appears. Only one test finishes the wizard; the others close it with Cancel.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using Microsoft.Win32;
using Xunit;
using AddinExpress.AddIns.XLExtractRows;
using Excel = Microsoft.Office.Interop.Excel;
using static XLExtractRows.Tests.Dialogs;

namespace XLExtractRows.Tests
{
    /// <summary>The wizard's pages before the extraction: welcome, range, columns, options kept, toolbar.</summary>
    public class WizardTests
    {
        /// <summary>
        /// One bool per row of the check column, in row order; the cast throws if a cell holds no
        /// bool.
        /// </summary>
        private static bool[] Ticks(Form f)
        {
            return f.Find<TreeList>("tblDisplayColumns").Rows.Cast<DataGridViewRow>().Select(r => (bool)r.Cells[0].Value).ToArray();
        }

        [Fact]
        public void WelcomePageShowsTheTrialAndNextGoesOn()
        {
            // With 30 days the trial label is not red; the second host, with 5 days left, expects
            // red.
            using (var host = new Host(trialDays: 30))
            {
                host.PutTable();
                Run(() => host.RibbonButton.PerformClick(), On("Wizard", f =>
                {
                    LabelControl trial = f.Find<LabelControl>("WelcomeTrialInfoLabel");
                    Assert.Equal("Fully functional trial version: 30 days left", trial.Text);
                    Assert.NotEqual(Color.Red, trial.ForeColor);
                    Assert.Contains(DateTime.Today.Year.ToString(), f.Find<LabelControl>("WelcomeCopyrightLabel").Text);
                    // The version label must equal the add-in assembly's version as this test
                    // assembly references it.
                    Assert.Equal(typeof(Host).Assembly.GetReferencedAssemblies().First(a => a.Name == "XLExtractRows").Version.ToString(), f.Find<LabelControl>("lblVersion").Text);
                    Assert.False(f.Find<Button>("btnBack").Enabled);
                    f.Press("btnNext");
                    Assert.Equal("tsSelectFirstRange", f.Page());
                    // Back with an invalid address must not raise a message box: no step is queued
                    // for one, so an unanswered box would fail Run.
                    f.Find<ButtonEdit>("edFirstRange").Text = "zz";
                    f.Press("btnBack");
                    Assert.Equal("tsWelcome", f.Page());
                    f.Close();
                }));
            }
            using (var host = new Host(trialDays: 5))
            {
                host.PutTable();
                Run(() => host.RibbonButton.PerformClick(), On("Wizard", f =>
                {
                    Assert.Equal(Color.Red, f.Find<LabelControl>("WelcomeTrialInfoLabel").ForeColor);
                    f.Close();
                }));
            }
        }

        [Fact]
        public void RangePageGrowsTheSelectionPicksWithF4AndRefusesBadRanges()
        {
            using (var host = new Host())
            {
                host.PutTable();
                // Adds a second block at F10:G12 beside the main table, a one-row block and a
                // selection inside the table.
                host.Excel.get_Range("F10:G12").Value2 = new object[,] { { "Key", "Value" }, { "a", 1.0 }, { "b", 2.0 } };
                // Offset moves A1:D1 twenty rows down, giving A21:D21, a header with no rows under
                // it.
                host.Excel.get_Range("A1:D1").Offset[20, 0].Value2 = new object[,] { { "One", "row", "only", "here" } };
                host.Select("B2");
                ButtonEdit range = null;
                Run(() => host.RibbonButton.PerformClick(),
                    On("Wizard", f =>
                    {
                        f.Press("btnNext");
                        range = f.Find<ButtonEdit>("edFirstRange");
                        // From B2 the wizard widens the proposal to the whole table around it and
                        // selects that range in Excel too.
                        Assert.Equal("$A$1:$D$5", range.Text);
                        Assert.Equal("$A$1:$D$5", host.Sheet.Selection.get_AddressLocal(true, true, Excel.XlReferenceStyle.xlA1));
                        // The button inside the range edit opens the picker that the XlWindow step
                        // answers.
                        range.Controls.OfType<Button>().Single().PerformClick();
                    }),
                    On("XlWindow", f =>
                    {
                        // The wizard must hide while the picker is open; Pump gives it up to 100
                        // passes to do so.
                        Form wizard = Application.OpenForms.Cast<Form>().Single(w => w.GetType().Name == "Wizard");
                        for (int i = 0; i < 100 && wizard.Visible; i++) Pump(1);
                        Assert.False(wizard.Visible);
                        Assert.Equal("$A$1:$D$5", f.Controls.OfType<TextBox>().Single().Text);
                        // A single cell inside F10:G12 must come back widened to that whole block,
                        // as the next step checks.
                        f.Controls.OfType<TextBox>().Single().Text = "G11";
                        f.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                    }),
                    On("Wizard", f =>
                    {
                        Assert.Equal("$F$10:$G$12", range.Text);
                        // Three inputs are rejected in turn, each with its own message: unreadable
                        // text, the one-row block, and the empty H1:I3.
                        range.Text = "zz";
                        f.Press("btnNext");
                    }),
                    Message(text => Assert.Equal("Please select the valid range.", text)),
                    On("Wizard", f => { range.Text = "$A$21:$D$21"; f.Press("btnNext"); }),
                    Message(text => Assert.StartsWith("Range for search is not valid!", text)),
                    On("Wizard", f => { range.Text = "$H$1:$I$3"; f.Press("btnNext"); }),
                    Message(text => Assert.StartsWith("The Extract Data cannot process the selected range.", text)),
                    On("Wizard", f =>
                    {
                        // After the rejections the wizard is still on the range page, and a valid
                        // range then leads on to the columns page.
                        Assert.Equal("tsSelectFirstRange", f.Page());
                        range.Text = "$F$10:$G$12";
                        f.Press("btnNext");
                        Assert.Equal("tsDisplayColumns", f.Page());
                        f.Close();
                    }));
                // Once the wizard is closed the main window must be enabled again.
                Assert.True(host.Excel.MainWindow.Enabled);
                host.Select("B2");
                // In R1C1 style the proposal follows suit, so A1:D5 shows as R1C1:R5C4.
                host.Excel.ReferenceStyle = Excel.XlReferenceStyle.xlR1C1;
                Run(() => host.RibbonButton.PerformClick(), On("Wizard", f =>
                {
                    f.Press("btnNext");
                    Assert.Equal("R1C1:R5C4", f.Find<ButtonEdit>("edFirstRange").Text);
                    f.Press("btnNext");
                    Assert.Equal("tsDisplayColumns", f.Page());
                    f.Close();
                }));
            }
        }

        [Fact]
        public void ATableIsTakenWholeAndItsHeaderRowIsFixed()
        {
            using (var host = new Host())
            {
                // The table starts at B2, so it covers B2:E6 including its header row, and D4 lies
                // inside it.
                host.Sheet.ListObjects.Add(new Excel.ListObject(host.PutTable("B2"), true));
                host.Select("D4");
                Run(() => host.RibbonButton.PerformClick(), On("Wizard", f =>
                {
                    f.Press("btnNext");
                    Assert.Equal("$B$2:$E$6", f.Find<ButtonEdit>("edFirstRange").Text);
                    f.Press("btnNext");
                    Assert.True(f.Find<CheckEdit>("checkHeaders").Checked);
                    Assert.False(f.Find<CheckEdit>("checkHeaders").Enabled);
                    f.Close();
                }));
            }
        }

        [Fact]
        public void ColumnsPageFindsTheHeaderAndCountsTickedColumns()
        {
            using (var host = new Host())
            {
                host.PutTable();
                Run(() => host.RibbonButton.PerformClick(), On("Wizard", f =>
                {
                    f.Press("btnNext");
                    f.Press("btnNext");
                    var tree = f.Find<TreeList>("tblDisplayColumns");
                    // Names come from row 1 and the sample values from row 2; the number 34 is
                    // listed as the text 34.
                    Assert.True(f.Find<CheckEdit>("checkHeaders").Checked);
                    Assert.Equal(new[] { "Name", "Dept", "City", "Age" }, tree.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value));
                    Assert.Equal(new[] { "Alice", "Sales", "Paris", "34" }, tree.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[2].Value));
                    // Unticking row 2 (City) leaves 3 of 4 ticked; unticking the other three
                    // leaves 0, and with no columns Next is disabled.
                    ClickCell(tree, 2);
                    Assert.Equal(new[] { true, true, false, true }, Ticks(f));
                    Assert.Equal("3", f.Find<LabelControl>("lblSelectedCount").Text);
                    for (int row = 0; row < 4; row++) if (row != 2) ClickCell(tree, row);
                    Assert.Equal("0", f.Find<LabelControl>("lblSelectedCount").Text);
                    Assert.False(f.Find<Button>("btnNext").Enabled);
                    // A click 6 pixels inside the check column's header, sent through Control's
                    // protected OnMouseUp, ticks every row again.
                    Rectangle header = tree.GetCellDisplayRectangle(0, -1, false);
                    typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Left, 1, header.Left + 6, header.Top + 6, 0) });
                    Assert.Equal(new[] { true, true, true, true }, Ticks(f));
                    Assert.True(f.Find<Button>("btnNext").Enabled);
                    f.Find<CheckEdit>("checkHeaders").Checked = false;
                    // The expected names are written in parentheses and then trimmed, so they
                    // compare as Column A to Column D; row 1 becomes the sample row.
                    Assert.Equal(new[] { "(Column A)", "(Column B)", "(Column C)", "(Column D)" }.Select(n => n.Trim('(', ')')), tree.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value));
                    Assert.Equal("Name", (string)tree.Rows[0].Cells[2].Value);
                    f.Close();
                }));
                // A range that starts at Alice's row is still taken as having a header.
                host.Select("A2");
                Run(() => host.RibbonButton.PerformClick(), On("Wizard", f =>
                {
                    f.Press("btnNext");
                    f.Find<ButtonEdit>("edFirstRange").Text = "$A$2:$D$5";
                    f.Press("btnNext");
                    Assert.True(f.Find<CheckEdit>("checkHeaders").Checked);
                    f.Close();
                }));
                // With numbers in row 1, the same full range is no longer taken as having a
                // header.
                host.Excel.get_Range("A1:D1").Value2 = new object[,] { { 1.0, 2.0, 3.0, 4.0 } };
                Run(() => host.RibbonButton.PerformClick(), On("Wizard", f =>
                {
                    f.Press("btnNext");
                    f.Find<ButtonEdit>("edFirstRange").Text = "$A$1:$D$5";
                    f.Press("btnNext");
                    Assert.False(f.Find<CheckEdit>("checkHeaders").Checked);
                    f.Close();
                }));
            }
        }

        [Fact]
        public void OptionsAreKeptAndRangeChoicesOnlyForTheSameRange()
        {
            using (var host = new Host())
            {
                host.PutTable();
                host.Excel.get_Range("F10:G12").Value2 = new object[,] { { "Key", "Value" }, { "a", 1.0 }, { "b", 2.0 } };
                // A full run with City unticked, grouping by item 1 (it reads back as Dept) with
                // chLevel2_GroupOne on, and the current workbook as the destination without
                // headers.
                Extract(host,
                    columns: f => ClickCell(f.Find<TreeList>("tblDisplayColumns"), 2),
                    mode: f => { f.Find<ComboBoxEdit>("comboGroup").SelectedIndex = 1; f.Find<CheckEdit>("chLevel2_GroupOne").Checked = true; },
                    result: f => { f.Find<CheckEdit>("chDestBookCurrent").Checked = true; f.Find<CheckEdit>("checkShowHeaders").Checked = false; });
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Host.OptionsKey))
                {
                    // Finish writes these six values under the options key; each is compared as a
                    // boxed int.
                    Assert.Equal(new object[] { 1, 0, 0, 1, 1, 0 }, new[] { "Group", "ShowNames", "SkipEmptyCells", "AutoFitColumns", "ToSameWorkbook", "ToMultipleSheets" }.Select(name => key.GetValue(name)));
                }
                // From B2 the proposal is A1:D5 again, so the unticked City column, the grouping
                // and the destination come back.
                host.Select("B2");
                Run(() => host.RibbonButton.PerformClick(), On("Wizard", f =>
                {
                    f.Press("btnNext");
                    f.Press("btnNext");
                    Assert.Equal(new[] { true, true, false, true }, Ticks(f));
                    f.Press("btnNext");
                    Assert.Equal("Dept", f.Find<ComboBoxEdit>("comboGroup").Text);
                    Assert.True(f.Find<CheckEdit>("chLevel2_GroupOne").Checked);
                    f.Press("btnNext");
                    Assert.True(f.Find<CheckEdit>("chDestBookCurrent").Checked);
                    Assert.False(f.Find<CheckEdit>("checkShowHeaders").Checked);
                    f.Close();
                }));
                // F10 proposes the other block, whose two columns come back all ticked: column
                // choices return only for the range they were made in.
                host.Select("F10");
                Run(() => host.RibbonButton.PerformClick(), On("Wizard", f =>
                {
                    f.Press("btnNext");
                    f.Press("btnNext");
                    Assert.Equal(new[] { true, true }, Ticks(f));
                    f.Close();
                }));
            }
        }

        [Fact]
        public void ToolbarOpensAboutHelpAndActivationAndTheSupportMailIsBuilt()
        {
            using (var host = new Host())
            {
                host.PutTable();
                // Finds a footer toolbar item by its text; Single fails when no item or several
                // items match.
                Func<Form, string, ToolStripItem> tool = (f, text) => f.Find<Control>("footerBarDockControl").Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == text);
                Run(() => host.RibbonButton.PerformClick(),
                    On("Wizard", f => tool(f, "About").PerformClick()),
                    On("aboutForm", f => { Assert.Equal("Trial version: 30 days left", f.Find<Label>("Licence").Text); f.Close(DialogResult.OK); }),
                    On("Wizard", f => tool(f, "Help").PerformClick()),
                    Message(text => Assert.Contains("help.chm", text)),
                    On("Wizard", f => tool(f, "Activation").PerformClick()),
                    On("Form", f => { f.Find<TextBox>("Code").Text = "EXTR2-0000"; f.Close(DialogResult.OK); }),
                    Message(text => Assert.Equal("The activation code is not valid.", text)),
                    On("Wizard", f =>
                    {
                        Assert.Equal("Fully functional trial version: 30 days left", f.Find<LabelControl>("WelcomeTrialInfoLabel").Text);
                        f.Close();
                    }));
                string mail;
                // The support mail is built outside the wizard; the checks fix the URL-encoded
                // subject prefix, a T/16.0 part that matches the host's default version, and the
                // Excel description in the body.
                using (var info = new AdxThreadInfo()) mail = info.GenerateSupportMail();
                Assert.StartsWith("mailto:support@samplesoft.example?subject=SampleSoft.example%20Extract%20Data%20for%20Microsoft%20Excel%20version%20", mail);
                Assert.Contains("T/16.0&body=", mail);
                Assert.Contains("Microsoft%20Excel%2064-bit%20(16.0)%20,%20Locale%20-%20", mail);
            }
        }
    }
}
