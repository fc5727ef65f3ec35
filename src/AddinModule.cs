/*
 * Adds one "Extract Data" command to Excel in three places: a ribbon tab, a toolbar and a popup on
 * the worksheet menu bar. All three open the wizard through ShowFormExtractRows. Excel sheet and
 * window events switch the three controls on or off together through EnableButtons. The state
 * depends on whether a worksheet is in front and whether its window is minimized. Initialization
 * sets up the Excel helper, the skin and the thread culture, in that order. Startup completion
 * shows the about form and help once per user. The error handler either silences add-in abort
 * exceptions or shows warning exceptions in a message box.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using AddinExpress.AddIns.XLExtractRows.Forms;

//ADX references
using AddinExpress.MSO;
using AddinExpress.AddIns.Common.XL;
using AddinExpress.AddIns.Common.Windows;
using AddinExpress.AddIns.Common;
using System.Drawing;
using DevExpress.LookAndFeel;
using System.Globalization;
using System.Threading;
using DevExpress.Skins;
using DevExpress.UserSkins;

namespace AddinExpress.AddIns.XLExtractRows
{
    /// <summary>
    /// The fixed ProgId and Guid give this class its COM identity for Office registration, so
    /// changing either registers it as a different add-in.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("XLRowExtractor.AddinModule")]
    [System.Runtime.InteropServices.Guid("36D5902C-2ED3-452D-A067-A632130732DF")]
    public class AddinModule : ADXAddinModule
    {
        /// <summary>
        /// Win32 maps a string to a message number that is the same for every caller passing that
        /// string; uiUserMsg gets its value this way and AddinModule_OnSendMessage compares
        /// incoming messages against it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint RegisterWindowMessage(string lpString);

        public AddinModule()
            : base()
        {
            // The skin assembly is registered before InitializeComponent runs, and
            // InitializeComponent assigns defaultLookAndFeel1 a skin name.
            DevExpress.Skins.SkinManager.Default.RegisterAssembly(typeof(AblebitsSP).Assembly);
            Application.EnableVisualStyles();
            InitializeComponent();
            // Please add any initialization code to the AddinInitialize event handler
            this.RegisterForAllUsers = false;
        }

        #region Add-in Express automatic code
        // Required by Add-in Express - do not modify
        // the methods within this region

        internal uint uiUserMsg = RegisterWindowMessage("WM_ADDIN_ROWEXTRACTOR");

        private ImageList imageList32;
        /// <summary>
        /// Source of the sheet and window events whose handlers call EnableButtons.
        /// </summary>
        private ADXExcelAppEvents adxExcelEvents;
        private ImageList imageList16;
        private ADXCommandBar cmdAblebitsBar;
        private ADXCommandBarButton adxRowExtractorButton;
        private ADXRibbonTab adxAblebitsRibbonTab;
        private ADXRibbonGroup adxRibbonGroup1;
        private ADXRibbonButton adxRibbonButton;
        private DevExpress.LookAndFeel.DefaultLookAndFeel defaultLookAndFeel1;
        /// <summary>
        /// Created in AddinModule_AddinInitialize, so it stays null until Excel raises that event.
        /// </summary>
        internal AppOptionsTemp OptionsTemp;
        private ADXCommandBar cmdAblebitsMenu;
        private ADXCommandBarPopup cmdAblebitsPopupMenu;
        private ADXCommandBarButton adxMenuButton1;
        private ADXCommandBarPopup cmdAblebitsToolboxPopupMenu;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The culture this thread had before AddinModule_AddinInitialize switched it to Excel's
        /// culture.
        /// </summary>
        private CultureInfo oldThreadCulture;

        /// <summary>
        /// In the designer wiring, the toolbar button and the menu button draw from the 16-pixel
        /// image list and the ribbon button from the 32-pixel one. All three click handlers end in
        /// ShowFormExtractRows. Module events hook initialization, startup, shutdown, errors,
        /// window messages and colour-scheme changes.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.imageList32 = new System.Windows.Forms.ImageList(this.components);
            this.adxExcelEvents = new AddinExpress.MSO.ADXExcelAppEvents(this.components);
            this.imageList16 = new System.Windows.Forms.ImageList(this.components);
            this.cmdAblebitsBar = new AddinExpress.MSO.ADXCommandBar(this.components);
            this.adxRowExtractorButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxAblebitsRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup1 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.defaultLookAndFeel1 = new DevExpress.LookAndFeel.DefaultLookAndFeel(this.components);
            this.cmdAblebitsMenu = new AddinExpress.MSO.ADXCommandBar(this.components);
            this.cmdAblebitsPopupMenu = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.cmdAblebitsToolboxPopupMenu = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.adxMenuButton1 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            // 
            // imageList32
            // 
            this.imageList32.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList32.ImageStream")));
            this.imageList32.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList32.Images.SetKeyName(0, "Rows-to-Columns-E-32.png");
            // 
            // adxExcelEvents
            // 
            this.adxExcelEvents.SheetActivate += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.adxExcelEvents_SheetActivate);
            this.adxExcelEvents.SheetDeactivate += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.adxExcelEvents_SheetDeactivate);
            this.adxExcelEvents.WindowResize += new AddinExpress.MSO.ADXHostWindow_EventHandler(this.adxExcelEvents_WindowResize);
            this.adxExcelEvents.WindowActivate += new AddinExpress.MSO.ADXHostWindow_EventHandler(this.adxExcelEvents_WindowActivate);
            this.adxExcelEvents.WindowDeactivate += new AddinExpress.MSO.ADXHostWindow_EventHandler(this.adxExcelEvents_WindowDeactivate);
            // 
            // imageList16
            // 
            this.imageList16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList16.ImageStream")));
            this.imageList16.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList16.Images.SetKeyName(0, "Rows-to-Columns-E-16.bmp");
            // 
            // cmdAblebitsBar
            // 
            this.cmdAblebitsBar.CommandBarName = "AbleBits.com Toolbox";
            this.cmdAblebitsBar.CommandBarTag = "3c0c80a7-8d44-48f7-936a-e5be7231c1fb";
            this.cmdAblebitsBar.Controls.Add(this.adxRowExtractorButton);
            this.cmdAblebitsBar.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.cmdAblebitsBar.UpdateCounter = 9;
            // 
            // adxRowExtractorButton
            // 
            this.adxRowExtractorButton.Caption = "Extract Data";
            this.adxRowExtractorButton.ControlTag = "c58c0d8e-2766-41d3-b6f5-a7054db815ed";
            this.adxRowExtractorButton.Image = 0;
            this.adxRowExtractorButton.ImageList = this.imageList16;
            this.adxRowExtractorButton.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.adxRowExtractorButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIcon;
            this.adxRowExtractorButton.TooltipText = "Extract Data for Excel";
            this.adxRowExtractorButton.UpdateCounter = 22;
            this.adxRowExtractorButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxExtractRows_Click);
            // 
            // adxAblebitsRibbonTab
            // 
            this.adxAblebitsRibbonTab.Caption = "SampleSoft.example Toolbox";
            this.adxAblebitsRibbonTab.Controls.Add(this.adxRibbonGroup1);
            this.adxAblebitsRibbonTab.Id = "ABLEBITS-TOOLBOX.TAB";
            this.adxAblebitsRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.rtExcelWorkbook;
            this.adxAblebitsRibbonTab.Shared = true;
            // 
            // adxRibbonGroup1
            // 
            this.adxRibbonGroup1.Caption = "Splitting Worksheets";
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton);
            this.adxRibbonGroup1.Id = "ABLEBITS-TOOLBOX.TAB.GROUPS.SPLITTINGDATA";
            this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup1.Ribbons = AddinExpress.MSO.ADXRibbons.rtExcelWorkbook;
            this.adxRibbonGroup1.Shared = true;
            // 
            // adxRibbonButton
            // 
            this.adxRibbonButton.Caption = "Extract Data";
            this.adxRibbonButton.Id = "ABLEBITS-TOOLBOX.RIBBON.ROWEXTRACTOR";
            this.adxRibbonButton.Image = 0;
            this.adxRibbonButton.ImageList = this.imageList32;
            this.adxRibbonButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.rtExcelWorkbook;
            this.adxRibbonButton.ScreenTip = "Extract Data for Microsoft Excel";
            this.adxRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.rxcsLarge;
            this.adxRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButton1_OnClick);
            // 
            // defaultLookAndFeel1
            // 
            this.defaultLookAndFeel1.LookAndFeel.SkinName = "Ablebits_Blue1";
            // 
            // cmdAblebitsMenu
            // 
            this.cmdAblebitsMenu.CommandBarName = "Worksheet Menu Bar";
            this.cmdAblebitsMenu.CommandBarTag = "57c52e30-75d1-43bc-9d0a-20a8c6475d9f";
            this.cmdAblebitsMenu.Controls.Add(this.cmdAblebitsPopupMenu);
            this.cmdAblebitsMenu.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.cmdAblebitsMenu.UpdateCounter = 8;
            // 
            // cmdAblebitsPopupMenu
            // 
            this.cmdAblebitsPopupMenu.AfterID = 30010;
            this.cmdAblebitsPopupMenu.Caption = "SampleSoft.example";
            this.cmdAblebitsPopupMenu.Controls.Add(this.cmdAblebitsToolboxPopupMenu);
            this.cmdAblebitsPopupMenu.ControlTag = "ABLEBITS.ADDINS.TOOLBAR";
            this.cmdAblebitsPopupMenu.UpdateCounter = 8;
            // 
            // cmdAblebitsToolboxPopupMenu
            // 
            this.cmdAblebitsToolboxPopupMenu.Caption = "SampleSoft.example Toolbox";
            this.cmdAblebitsToolboxPopupMenu.Controls.Add(this.adxMenuButton1);
            this.cmdAblebitsToolboxPopupMenu.ControlTag = "G=5/OG=10";
            this.cmdAblebitsToolboxPopupMenu.UpdateCounter = 10;
            // 
            // adxMenuButton1
            // 
            this.adxMenuButton1.Caption = "Extract Data";
            this.adxMenuButton1.ControlTag = "2b8264a0-d5ec-4f9f-aedd-f70c4d8ea630";
            this.adxMenuButton1.Image = 0;
            this.adxMenuButton1.ImageList = this.imageList16;
            this.adxMenuButton1.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.adxMenuButton1.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonAutomatic;
            this.adxMenuButton1.UpdateCounter = 17;
            this.adxMenuButton1.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxMenuButton1_Click);
            // 
            // AddinModule
            // 
            this.AddinName = "Extract Data for Microsoft Excel";
            this.Namespace = "http://schemas.add-in-express.com/excel/customui";
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
            this.AddinFinalize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinFinalize);
            this.OnError += new AddinExpress.MSO.ADXError_EventHandler(this.AddinModule_OnError);
            this.OnSendMessage += new ADXSendMessage_EventHandler(AddinModule_OnSendMessage);
            this.OfficeColorSchemeChanged += new OfficeColorSchemeChanged_EventHandler(this.AddinModule_OfficeColorSchemeChanged);

        }

        /// <summary>
        /// Gives the base module a component container, creating an empty one if
        /// InitializeComponent has not run yet.
        /// </summary>
        public override IContainer GetContainer()
        {
            if (components == null)
                components = new Container();
            return components;
        }

        /// <summary>
        /// Run by COM registration of the assembly; the type is handed to the Add-in Express
        /// registration routine.
        /// </summary>
        [ComRegisterFunction()]
        public static void AddinRegister(Type t)
        {
            ADXAddinModule.ADXRegister(t);
        }

        /// <summary>
        /// Counterpart run at COM unregistration.
        /// </summary>
        [ComUnregisterFunction()]
        public static void AddinUnregister(Type t)
        {
            ADXAddinModule.ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }
        #endregion

        /// <summary>
        /// Null when the running base module is not an AddinModule, because the cast uses as.
        /// </summary>
        public static AddinModule CurrentInstance
        {
            get { return ADXAddinModule.CurrentInstance as AddinModule; }
        }

        /// <summary>
        /// Null when the host is not Excel, for the same reason.
        /// </summary>
        public Excel._Application ExcelApp
        {
            get { return this.HostApplication as Excel._Application; }
        }

        /// <summary>
        /// adxExcelUtils is initialized first because ChangeSkinStyle and the culture switch both
        /// read adxExcelUtils.Application. The old culture is saved before the switch, so parsing
        /// and formatting on this thread then follow Excel's culture.
        /// </summary>
        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            adxExcelUtils.Initialize(this.ExcelApp);
            this.ChangeSkinStyle(this.OfficeColorScheme);

            this.oldThreadCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = adxExcelUtils.Application.excelCulture;
            this.OptionsTemp = new AppOptionsTemp();
        }

        private void adxExtractRows_Click(object sender)
        {
            this.ShowFormExtractRows();
        }

        private void adxRibbonButton1_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            this.ShowFormExtractRows();
        }

        /// <summary>
        /// Single entry point shared by the ribbon, toolbar and menu click handlers.
        /// </summary>
        private void ShowFormExtractRows()
        {
            Wizard.Execute(this);
        }

        /// <summary>
        /// Keeps the ribbon, menu and toolbar copies of the command in one shared enabled state.
        /// </summary>
        private void EnableButtons(bool AEnabled)
        {
            this.adxRibbonButton.Enabled = AEnabled;
            this.adxMenuButton1.Enabled = AEnabled;
            this.adxRowExtractorButton.Enabled = AEnabled;
        }

        private void adxExcelEvents_SheetActivate(object sender, object hostObj)
        {
            // hostObj is the sheet just activated; anything adxWorksheetUtils.IsWorksheet rejects
            // disables the command.
            this.EnableButtons(adxWorksheetUtils.IsWorksheet(hostObj));
        }

        private void adxExcelEvents_SheetDeactivate(object sender, object hostObj)
        {
            // The sheet that was deactivated is not checked; the application's ActiveSheet is
            // checked instead. Its reference is released in finally even if the check throws.
            object sheet = null;
            try
            {
                sheet = this.ExcelApp.ActiveSheet;
                this.EnableButtons(adxWorksheetUtils.IsWorksheet(sheet));
            }
            finally
            {
                adxUtils.ReleaseComObject(sheet);
            }
        }

        private void adxExcelEvents_WindowActivate(object sender, object hostObj, object window)
        {
            object sheet = null;
            try
            {
                // WindowState is read by late binding with Excel's culture. A minimized window
                // disables the command even when its active sheet is a worksheet.
                Excel.XlWindowState windowState = (Excel.XlWindowState)window.GetType().InvokeMember("WindowState", BindingFlags.GetProperty, null, window, null, adxExcelUtils.Application.excelCulture);
                sheet = (window as Excel.Window).ActiveSheet;
                this.EnableButtons(windowState != Excel.XlWindowState.xlMinimized && adxWorksheetUtils.IsWorksheet(sheet));
            }
            finally
            {
                adxUtils.ReleaseComObject(sheet);
            }
        }

        private void adxExcelEvents_WindowDeactivate(object sender, object hostObj, object window)
        {
            Excel.Workbooks workbooks = null;
            try
            {
                workbooks = this.ExcelApp.Workbooks;
                // With one workbook or none, the command is disabled when a window deactivates.
                // With more workbooks, the state is left as it is for the next activation event to
                // set.
                if (workbooks.Count <= 1)
                {
                    this.EnableButtons(false);
                    return;
                }
            }
            finally
            {
                adxUtils.ReleaseComObject(workbooks);
            }
        }

        private void adxExcelEvents_WindowResize(object sender, object hostObj, object window)
        {
            object sheet = null;
            try
            {
                // Same test as adxExcelEvents_WindowActivate. Minimizing disables the command, and
                // restoring a window whose active sheet is a worksheet enables it again.
                Excel.XlWindowState windowState = (Excel.XlWindowState)window.GetType().InvokeMember("WindowState", BindingFlags.GetProperty, null, window, null, adxExcelUtils.Application.excelCulture);
                sheet = (window as Excel.Window).ActiveSheet;
                this.EnableButtons(windowState != Excel.XlWindowState.xlMinimized && adxWorksheetUtils.IsWorksheet(sheet));
            }
            finally
            {
                adxUtils.ReleaseComObject(sheet);
            }
        }

        private void AddinModule_AddinFinalize(object sender, EventArgs e)
        {
            // Leaves all three controls enabled at shutdown, whatever the last window state was.
            EnableButtons(true);
        }

        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            // When Excel was started by another program rather than by the user, the button state
            // is left alone and no first-run windows appear.
            if (!this.ExcelApp.UserControl)
                return;
            // If no workbook is open at startup, the command stays disabled until a worksheet is
            // activated.
            this.EnableButtons(this.ExcelApp.Workbooks.Count >= 1);
            this.ShowHelpAbout();
        }

        private void ShowHelpAbout()
        {
            Microsoft.Win32.RegistryKey regKey = null;
            try
            {
                // CreateSubKey opens the add-in's key under the current user or creates it. Any
                // failure leaves regKey null, which skips the first-run step.
                regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(this.RegistryKey);
            }
            catch
            {
                regKey = null;
            }

            if (regKey != null)
            {
                // The first-run windows appear only while Started is missing or zero. Because 1 is
                // written before the about form opens, a failure in that form or in help still
                // marks the first run as done.
                if (regKey.GetValue("Started") == null || Convert.ToInt32(regKey.GetValue("Started")) == 0)
                {
                    regKey.SetValue("Started", 1, Microsoft.Win32.RegistryValueKind.DWord);

                    // The using block disposes AdxThreadInfo, which releases its helper object
                    // once the modal about form closes.
                    using (AdxThreadInfo ati = new AdxThreadInfo())
                    {
                        ati.ShowAboutForm();
                    }

                    adxHtmlHelp.ShowHelp(Consts.ProductHelpFilePath, "/first-start.html");
                }
                regKey.Close();
            }
        }

        private void RemoveUnusedButtons()
        {
            Office.CommandBar cell_cmd_bar = null;
            Office.CommandBarPopup cmd_bar_popup = null;
            Office.CommandBarControl tabSplitterButton = null;
            try
            {
                cell_cmd_bar = this.ExcelApp.CommandBars["Worksheet Menu Bar"];
                if (cell_cmd_bar != null)
                {
                    cmd_bar_popup = cell_cmd_bar.FindControl(Type.Missing, 30007, Type.Missing, Type.Missing, false) as Office.CommandBarPopup;
                    tabSplitterButton = cmd_bar_popup.Controls["Duplicate Remover"];

                    if (tabSplitterButton != null && tabSplitterButton.Tag == "{22CDF9D2-356E-407F-853E-65C8782CE76A}")
                        tabSplitterButton.Delete();
                }
            }
            catch
            {
            }
            finally
            {
                adxUtils.ReleaseComObject(tabSplitterButton);
                adxUtils.ReleaseComObject(cmd_bar_popup);
                adxUtils.ReleaseComObject(cell_cmd_bar);
            }
        }

        /// <summary>
        /// Abort exceptions end an operation without any message. Warnings show their text in an
        /// HTML message box. Any other error keeps Handled unset.
        /// </summary>
        private void AddinModule_OnError(ADXErrorEventArgs e)
        {
            if (e.ADXError.InnerException is EAdxExcelAddinAbortException)
            {
                e.Handled = true;
                return;
            }
            else if (e.ADXError.InnerException is EAdxExcelAddinWarning)
            {
                // handled error
                MessageBoxHtml.Show(e.ADXError.InnerException.Message,
                    Consts.ProductNameShort,
                     MessageBoxButtons.OK,
                     MessageBoxIcon.Exclamation);
                e.Handled = true;
            }
        }

        private void AddinModule_OfficeColorSchemeChanged(object sender, 
            OfficeColorScheme theme)
        {
            this.ChangeSkinStyle(theme);
        }

        private void ChangeSkinStyle(OfficeColorScheme theme)
        {
            // Excel versions after 2010 always get one fixed skin. Older versions take the skin
            // matching the Office colour scheme, so a theme change only shows there.
            if (adxExcelUtils.Application.appVersion > XlReleaseVersion.xlrvExcel2010)
                UserLookAndFeel.Default.SetSkinStyle("Ablebits_MetroXL");
            else
                UserLookAndFeel.Default.SetSkinStyle(adxSkinUtils.GetSkinName(theme));
        }

        private void adxMenuButton1_Click(object sender)
        {
            this.ShowFormExtractRows();
        }

        void AddinModule_OnSendMessage(object sender, ADXSendMessageEventArgs e)
        {
            // Only the message registered as uiUserMsg is acted on; other messages pass through
            // untouched.
            if (e.Message == uiUserMsg)
            {
                // Workbooks is 1-based, so index Count is the last workbook in the collection.
                // That workbook is activated, and then its reference is released.
                Excel.Workbook workbook = adxExcelUtils.Application.Workbooks[adxExcelUtils.Application.Workbooks.Count];
                ((Excel._Workbook)workbook).Activate();
                adxUtils.ReleaseComObject(workbook);
            }
        }
    }
}
