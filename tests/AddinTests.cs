/*
 * Tests for loading the add-in into an Excel host, its three buttons, opening the wizard, its
 * warnings, the trial check, the skins and registration. Each test builds a Host whose constructor
 * options set up the first start, how Excel was started, the trial days left or the Excel version.
 * It then clicks the add-in's buttons or changes the workbook state and asserts the result.
 * Dialogs that a click opens are handled by the functions passed to Run after the action: On
 * matches a form by its type name, and Message handles a message box by its text. Some tests also
 * read values from the current user's registry.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.AddIns.XLExtractRows;
using AddinExpress.MSO;
using DevExpress.LookAndFeel;
using Microsoft.Win32;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using static XLExtractRows.Tests.Dialogs;

namespace XLExtractRows.Tests
{
    /// <summary>The add-in in Excel: loading, its buttons, opening the wizard, errors, skins, registration.</summary>
    public class AddinTests
    {
        /// <summary>
        /// Counts open forms whose type is named Wizard. Tests use it to check that a second click
        /// opened no extra wizard, and that cancels and warnings leave no wizard open.
        /// </summary>
        private static int OpenWizards { get { return Application.OpenForms.Cast<Form>().Count(f => f.GetType().Name == "Wizard"); } }

        [Fact]
        public void LoadingShowsThreeEnabledButtonsAndAboutOnlyOnFirstStart()
        {
            // A first start under user control is expected to show the about form, which is closed
            // with OK, and then a message naming help.chm.
            Run(() =>
            {
                using (var host = new Host(firstStart: true))
                {
                    Assert.Equal(3, host.Buttons.Count);
                    Assert.All(host.Buttons, b => Assert.True(b.Enabled));
                }
            }, On("aboutForm", f => f.Close(DialogResult.OK)), Message(text => Assert.Contains("help.chm", text)));
            // The first start writes Started = 1 under the add-in's key. The second load, with
            // default options, passes no dialog handlers.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Host.AddinKey))
                Assert.Equal(1, key.GetValue("Started"));
            Run(() => { using (new Host()) { } });
        }

        [Fact]
        public void ExcelStartedByAutomationSkipsTheFirstStart()
        {
            // With userControl false the host stands for Excel started by automation. The first
            // start is then skipped, so no Started value is written.
            Run(() => { using (new Host(firstStart: true, userControl: false)) { } });
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Host.AddinKey))
                Assert.Null(key.GetValue("Started"));
        }

        [Fact]
        public void ButtonsFollowTheActiveSheetAndWindow()
        {
            using (var host = new Host())
            {
                Func<bool> enabled = () => host.Buttons.All(b => b.Enabled);
                Assert.True(host.Buttons.All(b => b.Enabled));
                // Activating a chart sheet disables all three buttons, and reactivating the
                // worksheet enables them again. Minimising the window has the same effect.
                new Excel.Chart(host.Book, "Chart1").Activate();
                Assert.True(host.Buttons.All(b => !b.Enabled));
                host.Sheet.Activate();
                Assert.True(enabled());
                host.Book.Window.WindowState = Excel.XlWindowState.xlMinimized;
                Assert.True(host.Buttons.All(b => !b.Enabled));
                host.Book.Window.WindowState = Excel.XlWindowState.xlNormal;
                Assert.True(enabled());
                // Adding and then closing a second workbook returns to the first book, so the
                // buttons stay enabled. Closing the last book disables them.
                Excel.Workbook second = host.Excel.Workbooks.Add(Type.Missing);
                second.Close();
                Assert.True(enabled());
                host.Book.Close();
                Assert.True(host.Buttons.All(b => !b.Enabled));
                host.Addin.Disconnect();
                // After Disconnect, the three private button fields are read by reflection and
                // must all report enabled. The add-in is then connected again before the host is
                // disposed.
                Assert.True(new[] { "adxRibbonButton", "adxMenuButton1", "adxRowExtractorButton" }
                    .All(name => ((ADXControl)typeof(AddinModule).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(host.Addin)).Enabled));
                host.Addin.Connect(host.Excel);
            }
        }

        [Fact]
        public void EachButtonOpensOneWizardAtATime()
        {
            using (var host = new Host())
            {
                host.PutTable();
                // For each button, the handler clicks the ribbon button again while the wizard is
                // open. It asserts that there is still one wizard, then cancels it, so none are
                // open after the loop.
                foreach (ToolStripItem button in host.Buttons)
                    Run(() => button.PerformClick(), On("Wizard", f =>
                    {
                        host.RibbonButton.PerformClick();
                        Assert.Equal(1, OpenWizards);
                        f.Press("btnCancel");
                    }));
                Assert.Equal(0, OpenWizards);
            }
        }

        [Fact]
        public void GroupedSharedProtectedSheetsAndOldExcelEndInTheirWarning()
        {
            using (var host = new Host())
            {
                host.PutTable();
                // Adding a second sheet and extending the selection to it with Select(false)
                // groups the two sheets. Each later state is undone before the next one, so each
                // click meets exactly one blocking condition.
                var second = (Excel.Worksheet)host.Book.Worksheets.Add(Type.Missing, host.Sheet, Type.Missing, Type.Missing);
                host.Sheet.Select();
                second.Select(false);
                Run(() => host.RibbonButton.PerformClick(), Message(text => Assert.Contains("Multiple sheets are selected", text)));
                host.Sheet.Select();
                host.Book.MultiUserEditing = true;
                Run(() => host.RibbonButton.PerformClick(), Message(text => Assert.Contains("Please stop sharing the workbook", text)));
                host.Book.MultiUserEditing = false;
                host.Sheet.ProtectContents = true;
                Run(() => host.RibbonButton.PerformClick(), Message(text => Assert.Contains("Review tab -> Changes group", text)));
                host.Sheet.ProtectContents = false;
                // Version 11.0 is below the 2007 release the message asks for. The four warnings
                // end with no wizard open.
                host.Excel.Version = "11.0";
                Run(() => host.RibbonButton.PerformClick(), Message(text => Assert.Contains("requires Microsoft Excel 2007", text)));
                Assert.Equal(0, OpenWizards);
            }
        }

        [Fact]
        public void ExpiredTrialShowsTheTrialFormThatAcceptsNoCodeAndNoWizard()
        {
            // Zero trial days make the stub's licence state read as expired. Enter code then runs
            // the stub's Method2, whose dialog is a plain Form; any code given to it gets the "not
            // valid" message.
            using (var host = new Host(trialDays: 0))
            {
                host.PutTable();
                Run(() => host.RibbonButton.PerformClick(),
                    On("trialForm", f =>
                    {
                        Assert.Equal("Your trial period has expired.", f.Find<Label>("Message").Text);
                        // The trial form's buttons have no names, so Enter code is found by its
                        // text inside the single button panel.
                        f.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Enter code").PerformClick();
                    }),
                    On("Form", f => { f.Find<TextBox>("Code").Text = "EXTR2-1234"; f.Close(DialogResult.OK); }),
                    Message(text => Assert.Contains("not valid", text)),
                    On("trialForm", f => f.Close(DialogResult.Cancel)));
                Assert.Equal(0, OpenWizards);
            }
        }

        [Fact]
        public void WarningFromTheWizardIsShownAndAbortIsSilent()
        {
            using (var host = new Host())
            {
                host.PutTable();
                Run(() => host.RibbonButton.PerformClick(),
                    On("Wizard", f => { host.Sheet.ProtectContents = true; f.Press("btnNext"); }),
                    Message(text => Assert.Contains("You can not use the Extract Data on a protected sheet", text)),
                    On("Wizard", f => f.Close()));
                host.Sheet.ProtectContents = false;
                host.Sheet.TransitionExpEval = true;
                Run(() => host.RibbonButton.PerformClick(),
                    On("Wizard", f => { f.Press("btnNext"); f.Press("btnNext"); }),
                    Message(text => Assert.Contains("Transition formula evaluation", text), DialogResult.No),
                    On("Wizard", f => { Assert.Equal("tsSelectFirstRange", f.Page()); f.Close(); }));
                Assert.True(host.Sheet.TransitionExpEval);
            }
        }

        [Fact]
        public void ColourSchemeChoosesTheSkinAndNewExcelGetsTheMetroWizard()
        {
            // The wizard counts as the metro layout when its main page control is exactly as wide
            // as the navigation panel.
            Func<Form, bool> metro = f => f.Find<Control>("pcMain").Width == f.Find<Control>("pnlNavigation").Width;
            using (var host = new Host(version: "12.0"))
            {
                // Excel 12.0 starts with the Blue1 skin, and setting the colour scheme to Black
                // switches the skin at once. The wizard then uses the classic layout with a
                // background image.
                Assert.Equal("Ablebits_Blue1", UserLookAndFeel.Default.SkinName);
                host.Addin.OfficeColorScheme = OfficeColorScheme.Black;
                Assert.Equal("Ablebits_Black", UserLookAndFeel.Default.SkinName);
                host.PutTable();
                Run(() => host.RibbonButton.PerformClick(), On("Wizard", f => { Assert.False(metro(f)); Assert.NotNull(f.BackgroundImage); f.Close(); }));
            }
            using (var host = new Host(version: "15.0"))
            {
                // Excel 15.0 gets the MetroXL skin, and its wizard uses the metro layout and stays
                // on top.
                Assert.Equal("Ablebits_MetroXL", UserLookAndFeel.Default.SkinName);
                host.PutTable();
                Run(() => host.RibbonButton.PerformClick(), On("Wizard", f => { Assert.True(metro(f)); Assert.True(f.TopMost); f.Close(); }));
            }
        }

        [Fact]
        public void RegisterAndUnregister()
        {
            const string key = @"Software\Microsoft\Office\Excel\Addins\XLRowExtractor.AddinModule";
            AddinModule.AddinRegister(typeof(AddinModule));
            using (RegistryKey registered = Registry.CurrentUser.OpenSubKey(key))
                Assert.Equal(3, registered.GetValue("LoadBehavior"));
            AddinModule.AddinUnregister(typeof(AddinModule));
            Assert.Null(Registry.CurrentUser.OpenSubKey(key));
        }
    }
}
