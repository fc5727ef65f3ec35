/*
 * Runs the multi-step Excel wizard dialog that picks a data range, chooses header and output
 * options and then starts the row extraction. The constructor builds the form, applies the current
 * DevExpress skin, reads the selection that was active when the wizard opened, and picks the start
 * page from the license state. Navigation moves the tab control `pcMain` forward and back over
 * visible pages. After every page change, RefreshButtons sets which command buttons are shown.
 * UpdateInfoPanelsState and the Connect/Disconnect helpers keep the Next, Back and Finish handler
 * fields in step with the license state. SetBaseRange and AutoExpandRange turn a selection into
 * the working range and decide whether its first row is a header.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.AddIns.Common.XL;

namespace AddinExpress.AddIns.XLExtractRows.Forms
{

	#region Class Wizard

	internal partial class Wizard : DevExpress.XtraEditors.XtraForm
	{
		#region Members

		/// <summary>
		/// Windows message sent when the application is activated or deactivated; WndProc uses it
		/// to raise or lower the form's z-order on newer Excel versions.
		/// </summary>
		private const int WM_ACTIVATEAPP = 0x1C;
		/// <summary>
		/// Excel selection captured when the wizard was created; the finalizer releases this COM
		/// reference.
		/// </summary>
		private Microsoft.Office.Interop.Excel.Range StartingRange;

		/// <summary>
		/// Address of the current base range; SetBaseRange compares it with the saved options
		/// address to decide whether to reuse the stored header setting.
		/// </summary>
		private string BaseRangeAddress = string.Empty;
		private string BaseRangeAddress_old = string.Empty;
		private bool boInitControlsDone;
		private bool boHasTableHeader;
		/// <summary>
		/// Starts as true, so by default results go to the workbook that holds the source data.
		/// </summary>
		private bool boResultToSameWorkbook = true;
		private bool MergeCellsExists;
		private AddinModule AdxAddin;

		private DoList2Cards l2c;
		/// <summary>
		/// COM range for the extraction; the finalizer releases it together with StartingRange.
		/// </summary>
		private Microsoft.Office.Interop.Excel.Range rangeExtractRows;
		private bool boHeadersIsSet;
		/// <summary>
		/// Design-time Y positions of the formatting label and three check boxes, recorded in the
		/// constructor before any layout change so the original positions stay available.
		/// </summary>
		private int in_lblOptionsFormatting_Y;
		private int in_checkShowHeaders_Y;
		private int in_checkAutoFit_Y;
		private int in_checkSkipEmpty_Y;
		private System.Drawing.Point headerCheckEditLocationOffset = new System.Drawing.Point(0, 0);
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit headerCheckEdit;
		private DevExpress.Skins.Skin currentSkin;
		/// <summary>
		/// Maps each wizard tab page to the label that names its step in the left-hand step list.
		/// </summary>
		private readonly Dictionary<DevExpress.XtraTab.XtraTabPage, System.Windows.Forms.Control> arrTabPageLabels;
		/// <summary>
		/// Handler chains for the Next, Back and Finish actions; ConnectButtonHandlers keeps
		/// exactly one internal handler in each, and DisconnectButtonHandlers empties them when the
		/// trial has expired.
		/// </summary>
		private EventHandler btnNextClickHandler;
		private EventHandler btnBackClickHandler;
		private EventHandler btnFinishClickHandler;
		private static Wizard activeForm;

		private System.ComponentModel.IContainer components;
		private DevExpress.XtraEditors.PanelControl pnlCommand;
		private DevExpress.XtraEditors.SimpleButton btnStop;
		private DevExpress.XtraEditors.SimpleButton btnCancel;
		private DevExpress.XtraEditors.SimpleButton btnNext;
		private DevExpress.XtraEditors.SimpleButton btnBack;
		private DevExpress.XtraEditors.SimpleButton btnFinish;
		private System.Windows.Forms.ImageList imlWorksheetsTree16x16;
		private DevExpress.XtraBars.StandaloneBarDockControl footerBarDockControl;
		private DevExpress.XtraBars.BarDockControl barDockControlTop;
		private DevExpress.XtraBars.BarDockControl barDockControlBottom;
		private DevExpress.XtraBars.BarDockControl barDockControlLeft;
		private DevExpress.XtraBars.BarDockControl barDockControlRight;
		public DevExpress.XtraBars.BarManager addinBarManager;
		private DevExpress.XtraBars.Bar bar1;
		private DevExpress.XtraBars.BarButtonItem btnAbout;
		private DevExpress.XtraBars.BarButtonItem btnHelp;
		private DevExpress.XtraBars.BarButtonItem btnSupport;
		private DevExpress.XtraBars.BarButtonItem btnOptions;
		private DevExpress.XtraBars.BarButtonItem btnReg;
		private DevExpress.XtraBars.BarButtonItem barButtonItem5;
		private DevExpress.XtraEditors.LabelControl AddinNameLabel;
		private DevExpress.XtraEditors.PanelControl StepNamesPanel;
		private DevExpress.XtraEditors.LabelControl FinishStepLabel;
		private DevExpress.XtraEditors.LabelControl ResultOptionsStepLabel;
		private DevExpress.XtraEditors.LabelControl OptionsStepLabel;
		private DevExpress.XtraEditors.LabelControl KeyColumnsStepLabel;
		private DevExpress.XtraEditors.LabelControl SelectFirstRangeStepLabel;
		private DevExpress.XtraEditors.LabelControl WelcomeStepLabel;
		private DevExpress.XtraEditors.PanelControl CurrentStepIndicatorImagePanel;
		private System.Windows.Forms.PictureBox CurrentStepIndicatorImage;
		private DevExpress.XtraEditors.PanelControl pnlMainLeft;
		private System.Windows.Forms.Panel pnlNavigation;
		private DevExpress.XtraTab.XtraTabPage tsFinish;
		private DevExpress.XtraEditors.PanelControl FinishMainPanel;
		private DevExpress.XtraEditors.PanelControl pnlActionProgress;
		private DevExpress.XtraEditors.LabelControl lblRowsCount;
		private DevExpress.XtraEditors.LabelControl lblRowsCountLabel;
		private DevExpress.XtraEditors.ProgressBarControl pbSearch;
		private DevExpress.XtraEditors.GroupControl gbCurrentSettings;
		private DevExpress.XtraEditors.LabelControl lblSingleRangeKeyColumns;
		private DevExpress.XtraEditors.LabelControl lblFinishMessage;
		private DevExpress.XtraEditors.LabelControl lblFinishHeader;
		private DevExpress.XtraTab.XtraTabPage tsResultOptions;
		private DevExpress.XtraEditors.PanelControl ResultOptionsMainPanel;
		private DevExpress.XtraEditors.CheckEdit checkAutoFit;
		private DevExpress.XtraEditors.LabelControl lblOptionsFormatting;
		private DevExpress.XtraEditors.CheckEdit checkShowHeaders;
		private DevExpress.XtraEditors.CheckEdit checkSkipEmpty;
		private DevExpress.XtraEditors.CheckEdit chDestBookCurrent;
		private DevExpress.XtraEditors.CheckEdit chDestBookNew;
		private System.Windows.Forms.Panel ResultOptionsTitlePanel;
		private System.Windows.Forms.PictureBox ResultOptionsTitleImage;
		private DevExpress.XtraEditors.LabelControl ResultOptionsTitleLabel;
		private DevExpress.XtraTab.XtraTabPage tsDisplayColumns;
		private DevExpress.XtraEditors.PanelControl DisplayColumnsMainPanel;
		private DevExpress.XtraEditors.CheckEdit checkHeaders;
		private DevExpress.XtraEditors.PanelControl DisplayColumnsTablePanel;
		private DevExpress.XtraTreeList.TreeList tblDisplayColumns;
		private DevExpress.XtraTreeList.Columns.TreeListColumn CheckboxColumn;
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
		private DevExpress.XtraTreeList.Columns.TreeListColumn NamesColumn;
		private DevExpress.XtraTreeList.Columns.TreeListColumn FirstRowDataColumn;
		private DevExpress.XtraEditors.LabelControl lblSelectedCount;
		private DevExpress.XtraEditors.LabelControl lblColumnsCount;
		private DevExpress.XtraEditors.SimpleButton btnClearAll;
		private DevExpress.XtraEditors.SimpleButton btnSelectAll;
		private System.Windows.Forms.Panel DisplayColumnsTitlePanel;
		private System.Windows.Forms.PictureBox DisplayColumnsTitleImage;
		private DevExpress.XtraEditors.LabelControl DisplayColumnsTitleLabel;
		private DevExpress.XtraTab.XtraTabPage tsKeyColumns;
		private DevExpress.XtraEditors.PanelControl KeyColumnsMainPanel;
		private DevExpress.XtraEditors.CheckEdit chLevel1_Row;
		private DevExpress.XtraEditors.ComboBoxEdit comboGroup;
		private DevExpress.XtraEditors.CheckEdit chLevel1_Group;
		private System.Windows.Forms.Panel KeyColumnsTitlePanel;
		private System.Windows.Forms.PictureBox KeyColumnsTitleImage;
		private DevExpress.XtraEditors.LabelControl KeyColumnsTitleLabel;
		private DevExpress.XtraTab.XtraTabPage tsSelectFirstRange;
		private DevExpress.XtraEditors.PanelControl SelectFirstRangeMainPanel;
		private DevExpress.XtraEditors.PanelControl AutoSelectTableTipPanel;
		private DevExpress.XtraEditors.LabelControl AutoSelectTableTipLabel;
		private System.Windows.Forms.PictureBox AutoSelectTableTipImage;
		private DevExpress.XtraEditors.ButtonEdit edFirstRange;
		private DevExpress.XtraEditors.LabelControl lblSelectDataRange;
		private DevExpress.XtraEditors.GroupControl ProcessFilteredOnlyPanel;
		private DevExpress.XtraEditors.LabelControl ProcessFilteredOnlyLabel;
		private System.Windows.Forms.Panel SelectFirstRangeTitlePanel;
		private System.Windows.Forms.PictureBox SelectFirstRangeTitleImage;
		private DevExpress.XtraEditors.LabelControl SelectFirstRangeTitleLabel;
		private DevExpress.XtraTab.XtraTabPage tsWelcome;
		private DevExpress.XtraEditors.PanelControl WelcomeMainPanel;
		private DevExpress.XtraEditors.LabelControl lblVersion;
		private DevExpress.XtraEditors.LabelControl WelcomeHomePageCaption;
		private DevExpress.XtraEditors.LabelControl WelcomeVersionCaption;
		private DevExpress.XtraEditors.LabelControl WelcomeSupportPageCaption;
		private DevExpress.XtraEditors.LabelControl WelcomeCopyrightLabel;
		private System.Windows.Forms.LinkLabel lblSupportPage;
		private System.Windows.Forms.LinkLabel lblHomePage;
		private DevExpress.XtraEditors.LabelControl WelcomeAddinInfoLabel;
		private DevExpress.XtraEditors.PanelControl pnlRegistrationInfo;
		private DevExpress.XtraEditors.LabelControl lblRegInfo4;
		private DevExpress.XtraEditors.LabelControl WelcomeLicenseNoCaption;
		private DevExpress.XtraEditors.LabelControl lblRegInfo2;
		private DevExpress.XtraEditors.LabelControl WelcomeLicensedToCaption;
		private DevExpress.XtraEditors.PanelControl pnlTrialInfo;
		private DevExpress.XtraEditors.LabelControl WelcomeClickNextButtonLabel;
		private DevExpress.XtraEditors.LabelControl WelcomeTrialInfoLabel;
		private DevExpress.XtraEditors.SimpleButton WelcomeEnterCodeButton;
		private DevExpress.XtraEditors.SimpleButton WelcomeBuyNowButton;
		private System.Windows.Forms.Panel WelcomeTitlePanel;
		private DevExpress.XtraEditors.LabelControl WelcomeTitleLabel;
		private System.Windows.Forms.PictureBox WelcomeTitleImage;
		private DevExpress.XtraTab.XtraTabControl pcMain;
		private DevExpress.XtraEditors.CheckEdit chLevel2_RowOne;
		private DevExpress.XtraEditors.CheckEdit chLevel2_RowMulti;
		private DevExpress.XtraEditors.CheckEdit chLevel2_GroupMulti;
		private DevExpress.XtraEditors.CheckEdit chLevel2_GroupOne;
		private DevExpress.XtraEditors.LabelControl lblOptionsDestination;
		private DevExpress.XtraEditors.LabelControl lblOptionsNaming_1;
		private DevExpress.XtraEditors.LabelControl lblOptionsNaming;
		private DevExpress.XtraEditors.ComboBoxEdit comboName;
		private DevExpress.Utils.ToolTipController toolTipController1;
		#endregion
		/// <summary>
		/// Registers the skin assembly before InitializeComponent so that designer-assigned skin
		/// names resolve while the controls are built. The handler fields are set by
		/// InitializeUserObjetcs, and DPI scaling is applied last, after all sizes and positions
		/// are final.
		/// </summary>
		internal Wizard(AdxThreadInfo threadInfo)
		{
			DevExpress.Skins.SkinManager.Default.RegisterAssembly(typeof(DevExpress.UserSkins.AblebitsSP).Assembly);
			InitializeComponent();

			InitializeImages();

			// we should use a header check box item from the original instance
			// where the CheckEdit which is added at design-time, has its Name property set
			headerCheckEdit = (DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit) tblDisplayColumns.RepositoryItems.Add("CheckEdit");

			// On Excel version 15 and later, the form is kept topmost and reparented to the Excel
			// window; WndProc then switches TopMost as Excel gains or loses focus.
			if ((int)adxExcelUtils.Application.appVersion >= 15)
			{
				// Office 2013
				TopMost = true;
				adxExcelUtils.ChangeFormOwner(this);
			}
			else
			{
				TopMost = false;
			}

			// The skin is applied once now and again on every global style change, so the
			// background image and the metro tweaks follow the user's skin.
			currentSkin = DevExpress.Skins.CommonSkins.GetSkin(DevExpress.LookAndFeel.UserLookAndFeel.Default);
			ApplyDefaultSkinStyle();
			DevExpress.LookAndFeel.UserLookAndFeel.Default.StyleChanged += DefaultLookAndFeel_StyleChanged;

			in_lblOptionsFormatting_Y = lblOptionsFormatting.Location.Y;
			in_checkShowHeaders_Y = checkShowHeaders.Location.Y;
			in_checkAutoFit_Y = checkAutoFit.Location.Y;
			in_checkSkipEmpty_Y = checkSkipEmpty.Location.Y;

			arrTabPageLabels = new Dictionary<DevExpress.XtraTab.XtraTabPage, System.Windows.Forms.Control> 
			{
				{tsWelcome, WelcomeStepLabel},
				{tsSelectFirstRange, SelectFirstRangeStepLabel},
				{tsDisplayColumns, KeyColumnsStepLabel},
				{tsKeyColumns, OptionsStepLabel},
				{tsResultOptions, ResultOptionsStepLabel},
				{tsFinish, FinishStepLabel}
			};

			AdxAddin = AddinModule.CurrentInstance;
			l2c = new DoList2Cards();
			// Whatever is selected in Excel at this moment becomes the starting point of the
			// wizard.
			StartingRange = (Microsoft.Office.Interop.Excel.Range)adxExcelUtils.Application.Selection;
			LoadFormOptions();

			InitializeUserObjetcs(threadInfo);

			// --------------
			// DPI scaling

			SetDpiScaling();
		}

		/// <summary>
		/// Drops the add-in reference and releases the two Excel COM ranges held by the form, so
		/// Excel is not kept holding them after the form is collected.
		/// </summary>
		~Wizard()
		{
			AdxAddin = null;

			if (StartingRange != null)
			{
				AddinExpress.AddIns.Common.adxUtils.ReleaseComObject(StartingRange);
				StartingRange = null;
			}

			if (rangeExtractRows != null)
			{
				AddinExpress.AddIns.Common.adxUtils.ReleaseComObject(rangeExtractRows);
				rangeExtractRows = null;
			}
		}

		/// <summary>
		/// Reuses the welcome page's title image on the other four title bars, so the image is only
		/// needed once in the designer.
		/// </summary>
		private void InitializeImages()
		{
			var titleImage = WelcomeTitleImage.Image;

			new []
			{
				WelcomeTitleImage,
				SelectFirstRangeTitleImage,
				ResultOptionsTitleImage,
				KeyColumnsTitleImage,
				DisplayColumnsTitleImage
			}.ToList().ForEach(item => item.Image = titleImage);
		}
		
		/// <summary>
		/// Looks up a resource named "&lt;skinName&gt;_wizard_big_bg", for example
		/// "SomeSkin_wizard_big_bg". ResourceManager.GetObject returns null for a missing name, and
		/// in that case the background image is cleared.
		/// </summary>
		private void ApplyDefaultSkinStyle()
		{
			string skinName = DevExpress.LookAndFeel.UserLookAndFeel.Default.SkinName;
			string imageName = string.Format("{0}_{1}", skinName, "wizard_big_bg");
			Bitmap bgImage = (Bitmap)global::AddIns.Templates.Properties.Resources.ResourceManager.GetObject(imageName, global::AddIns.Templates.Properties.Resources.Culture);
			this.BackgroundImage = bgImage;

			if (DevExpress.LookAndFeel.UserLookAndFeel.Default.SkinName == "Ablebits_MetroXL")
			{
				ApplyMetroSkinStyle();
			}
		}

		/// <summary>
		/// The table panel's left edge, width and gap to the right of the tab control are read
		/// before ApplyWizardAppearance runs, because that call may move or resize the panel. The
		/// gap is then restored as right padding on the navigation panel, plus one pixel.
		/// </summary>
		private void ApplyMetroSkinStyle()
		{
			DisplayColumnsTablePanel.Padding = new Padding(0);
			var displayColumnsPanelLeftPos = DisplayColumnsTablePanel.Left;
			var displayColumnsPanelWidth = DisplayColumnsTablePanel.Width;
			int tabControlPanelRightGap = pcMain.Width - DisplayColumnsTablePanel.Right;
			AddinExpress.AddIns.Common.XL.adxSkinXL.MetroSkin.ApplyWizardAppearance(this, displayColumnsPanelLeftPos, displayColumnsPanelWidth);
			pcMain.Width = pnlNavigation.Width;
			pnlNavigation.Padding = new Padding(pnlNavigation.Padding.Left, pnlNavigation.Padding.Top, tabControlPanelRightGap + 1, pnlNavigation.Padding.Bottom);
			// Gives the focused row and cell the same text color as ordinary rows, so focus in the
			// column list does not change how the text looks.
			new [] { tblDisplayColumns }.ToList().ForEach((item) =>
			{
				item.Appearance.FocusedRow.ForeColor = item.Appearance.Row.ForeColor;
				item.Appearance.FocusedRow.Options.UseForeColor = false;
				item.Appearance.FocusedCell.ForeColor = item.Appearance.Row.ForeColor;
				item.Appearance.FocusedCell.Options.UseForeColor = false;
			});
		}

		private void DefaultLookAndFeel_StyleChanged(object sender, EventArgs e)
		{
			ApplyDefaultSkinStyle();
		}
		/// <summary>
		/// For WM_ACTIVATEAPP, a nonzero WParam means Excel is being activated. A visible wizard
		/// then becomes topmost and is shown again; on deactivation it drops TopMost so other
		/// applications can cover it. The message is always passed on to the base WndProc.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message msg)
		{
			bool b;

			switch (msg.Msg)
			{
				case WM_ACTIVATEAPP:

					if ((int)adxExcelUtils.Application.appVersion >= 15)
					{
						b = ((int)msg.WParam != 0);

						if (Visible)
						{
							if (b)
							{
								TopMost = true;
								Show();
							}
							else
							{
								TopMost = false;
							}
						}
					}

					break;
			}
			base.WndProc(ref msg);
		}
		#region Routines

		private void InitializeUserObjetcs(AdxThreadInfo threadInfo)
		{

			pcMain.ShowTabHeader = DevExpress.Utils.DefaultBoolean.True;
			pcMain.SelectedTabPage = tsWelcome;

			WelcomeCopyrightLabel.Text = string.Format(WelcomeCopyrightLabel.Text, DateTime.Today.Year);
			lblVersion.Text = Consts.ProductVersion.ToString();

			bool boRegForSuppurt = false;
			UpdateInfoPanelsState(threadInfo);

			if (threadInfo.RegisteredVersion && threadInfo.ActivatedVersion)
			{
				boRegForSuppurt = true;

				// do not show welcome screen if the product is registered AND activated
				pcMain.SelectedTabPage = tsSelectFirstRange;
			}
			else
			{
				pcMain.SelectedTabPage = tsWelcome;
			}

			// ------------
			// update links

			lblHomePage.Links[0].LinkData = "http://www.vendor.example/extract-data-excel/index.php";

			// The support link carries the add-in key and a version string built as product
			// version, then the registration suffix chosen by boRegForSuppurt, then "/", then the
			// Excel version. Both parts are URL-escaped.
			lblSupportPage.Links[0].LinkData =
				string.Format(
				 "http://www.vendor.example/support/index.php?addin={0}&version={1}"
				, Uri.EscapeDataString(
					  "rowextractor.net"
				  )
				, Uri.EscapeDataString(
					  string.Format(
						  "{0}{1}{2}/{3}"
						  , Consts.ProductVersion.ToString()
						  , Consts.RegSuffixes[boRegForSuppurt]
						  , ""
						  ,
						  //
						  // HostVersion
						  //
						  adxExcelUtils.Application.ProductVersion)
					  ));

			RefreshButtons();
			Wizard_RefreshCaption(pcMain.SelectedTabPage);
		}
		/// <summary>
		/// Delegate.RemoveAll removes every occurrence of the matching internal handler, so
		/// repeated connects never leave duplicate subscriptions.
		/// </summary>
		private void DisconnectButtonHandlers()
		{
			btnNextClickHandler = (EventHandler) Delegate.RemoveAll(btnNextClickHandler, new EventHandler(internalNextClick));
			btnBackClickHandler = (EventHandler) Delegate.RemoveAll(btnBackClickHandler, new EventHandler(internalBackClick));
			btnFinishClickHandler = (EventHandler)Delegate.RemoveAll(btnFinishClickHandler, new EventHandler(internalFinishClick));
		}

		private void ConnectButtonHandlers()
		{
			// Clearing first keeps each handler chain at a single internal handler, however often
			// this method is called.
			DisconnectButtonHandlers();

			btnNextClickHandler += internalNextClick;
			btnBackClickHandler += internalBackClick;
			btnFinishClickHandler += internalFinishClick;
		}

		/// <summary>
		/// Selects the finish page first; if the selection did not end on tsFinish, nothing runs.
		/// Extraction runs only when the product is licensed or at least one trial day remains. A
		/// warning exception is shown as a message box and yields Cancel, while any other exception
		/// also sets Cancel and is then rethrown to the caller.
		/// </summary>
		private void Processdata()
		{
			pcMain.SelectedTabPage = tsFinish;

			if (pcMain.SelectedTabPage != tsFinish)
			{
				return;
			}

			// The license object is disposed before the extraction starts; only its check result
			// decides whether to continue.
			using (AdxThreadInfo threadInfo = new AdxThreadInfo())
			{
				if (!(threadInfo.RegisteredVersion && threadInfo.ActivatedVersion))
				{
					if (threadInfo.TrialDays < 1)
					{
						return;
					}
				}

			}

			try
			{
				StartExtract();
				DialogResult = DialogResult.OK;
			}
			catch (AddinExpress.AddIns.Common.XL.EAdxExcelAddinWarning e)
			{
				AddinExpress.AddIns.Common.MessageBoxHtml.Show(e.Message, "Extract Data for Microsoft Excel", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
				DialogResult = DialogResult.Cancel;
			}
			catch (Exception)
			{
				DialogResult = DialogResult.Cancel;
				throw;
			}
		}
		/// <summary>
		/// Treats each page's TabIndex as its position in TabPages and selects the next visible
		/// page after the current one. For example, with page 2 selected, page 3 hidden and page 4
		/// visible, it moves to page 4; if no later page is visible, the selection stays put.
		/// </summary>
		private void GotoNextPage()
		{

			DevExpress.XtraTab.XtraTabPage currentPage = null;

			// skip possible hidden pages
			for (int i = pcMain.SelectedTabPage.TabIndex + 1; i < pcMain.TabPages.Count; ++i)
			{
				if (pcMain.TabPages[i].PageVisible)
				{
					currentPage = pcMain.TabPages[i];
					break;
				}
			}

			// move to the next page if possible
			if (currentPage != null && currentPage.TabIndex > pcMain.SelectedTabPage.TabIndex)
			{
				pcMain.SelectedTabPage = currentPage;
			}
		}

		/// <summary>
		/// Mirrors GotoNextPage and searches backwards for the nearest visible page. On the first
		/// page the loop body never runs, so nothing changes.
		/// </summary>
		private void GotoPrevPage()
		{

			DevExpress.XtraTab.XtraTabPage currentPage = null;

			// skip possible hidden pages
			for (int i = pcMain.SelectedTabPage.TabIndex - 1; i >= 0; --i)
			{
				if (pcMain.TabPages[i].PageVisible)
				{
					currentPage = pcMain.TabPages[i];
					break;
				}
			}

			// move to the previous page if possible
			if (currentPage != null && currentPage.TabIndex < pcMain.SelectedTabPage.TabIndex)
			{
				pcMain.SelectedTabPage = currentPage;
			}
		}
		
		/// <summary>
		/// Resets all command buttons to the middle-page layout and then applies page overrides. On
		/// the welcome page Back is disabled and Next gets focus; on the result-options page Finish
		/// replaces Next. On the finish page only a Stop button remains, and it becomes the form's
		/// cancel button with no dialog result, so Esc does not close the form by itself.
		/// </summary>
		private void RefreshButtons()
		{
			btnBack.Visible = true;
			btnBack.Enabled = true;
			btnNext.Visible = true;
			btnFinish.Visible = false;

			btnCancel.Visible = true;
			bar1.Visible = true;
			btnStop.Visible = false;

			if (pcMain.SelectedTabPage == tsWelcome)
			{
				btnBack.Enabled = false;
				this.ActiveControl = btnNext;

				return;
			}

			if (pcMain.SelectedTabPage == tsResultOptions)
			{
				btnNext.Visible = false;
				btnFinish.Enabled = true;
				btnFinish.Visible = true;
				return;
			}

			if (pcMain.SelectedTabPage == tsFinish)
			{
				btnBack.Visible = false;
				btnNext.Visible = false;
				btnFinish.Visible = false;

				btnCancel.Visible = false;
				bar1.Visible = false;
				btnStop.Text = "Stop";
				btnStop.DialogResult = DialogResult.None;
				this.CancelButton = btnStop;
				btnStop.Visible = true;
			}
		}

		/// <summary>
		/// Runs the activation call, re-reads the license state into the welcome panels, and then
		/// restores the buttons; RefreshButtons runs last because UpdateInfoPanelsState may hide
		/// navigation buttons.
		/// </summary>
		private void ActivateProduct()
		{
			using (AdxThreadInfo threadInfo = new AdxThreadInfo())
			{
				threadInfo.AppObject.Method2("Extract Data for Microsoft Excel", Consts.ProductHelpFilePath, "Excel");

				UpdateInfoPanelsState(threadInfo);
			}
			RefreshButtons();
		}

		/// <summary>
		/// Starts from disconnected handlers and reconnects them only for a registered and
		/// activated product or a running trial. With five or fewer trial days left, the message
		/// turns red. With zero or fewer days, the text becomes bold red, the handlers stay
		/// disconnected and Next, Back and Finish are hidden, so the user cannot move past the
		/// welcome page.
		/// </summary>
		private void UpdateInfoPanelsState(AdxThreadInfo thr)
		{

			DisconnectButtonHandlers();
			if (thr.RegisteredVersion && thr.ActivatedVersion) // is registered
			{
				lblRegInfo2.Text = thr.InfRec;
				lblRegInfo4.Text = thr.DataPtr;
				ConnectButtonHandlers();

				btnReg.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
				pnlRegistrationInfo.Visible = true;
				pnlTrialInfo.Visible = false;
			}
			else // not registered
			{
				if (thr.TrialDays >= 1)
				{
					WelcomeTrialInfoLabel.Text = string.Format("Fully functional trial version: {0} days left", thr.TrialDays);
					if (thr.TrialDays <= 5)
					{
						WelcomeTrialInfoLabel.ForeColor = System.Drawing.Color.Red;
					}
					ConnectButtonHandlers();
				}
				else
				{
					WelcomeTrialInfoLabel.Text = "Your trial period has expired.";

					WelcomeTrialInfoLabel.Font = new System.Drawing.Font(WelcomeTrialInfoLabel.Font, System.Drawing.FontStyle.Bold);
					WelcomeTrialInfoLabel.ForeColor = System.Drawing.Color.Red;
					DisconnectButtonHandlers();

					btnNext.Visible = false;
					btnBack.Visible = false;
					btnFinish.Visible = false;
				}

				btnReg.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
				pnlRegistrationInfo.Visible = false;
				pnlTrialInfo.Visible = true;
			}
		}

		/// <summary>
		/// If Range is a ListObject it takes its Range
		/// If Range isn't a ListObject the routine expands the Range and
		/// looks for a ListObject
		/// </summary>
		/// <param name="ARange">Starting Range</param>
		/// <returns>ListObject - Dynamic Range </returns>
		private Microsoft.Office.Interop.Excel.Range AutoExpandRange(Microsoft.Office.Interop.Excel.Range ARange)
		{
			// For a selection inside a table, a table with data rows yields the whole table range;
			// an empty table yields only the top-left cell of ARange. Any other selection is
			// expanded to the surrounding data block, and ARange itself is returned when no data
			// range can be found.
			Microsoft.Office.Interop.Excel.Range tmp_range = null;
			if (adxRangeUtils.HasListObject(ARange))
			{
				object listO = adxRangeUtils.GetListObject(ARange);

				if (adxListObjectUtils.GetListRowsCount(listO) > 0) // ListObject contains data
				{
					tmp_range = adxListObjectUtils.Get_Range(listO);
				}
				else // ListObject is empty, use the top-left cell of the Listobject
				{
					tmp_range = ARange.Cells[1, 1] as Microsoft.Office.Interop.Excel.Range;
				}
			}
			else
			{
				tmp_range = adxRangeUtils.GetUsedDataRange(adxRangeUtils.ExpandRange(ARange, false));

				if (tmp_range == null)
				{
					// if there is no data and we can't understand the range demension
					tmp_range = ARange;
				}
			}
			return tmp_range;
		}
		/// <summary>
		/// Sets BaseRange to a regular range or to a ListObject and
		/// Sets to use a header row for a key column list
		/// </summary>
		private Microsoft.Office.Interop.Excel.Range SetBaseRange(Microsoft.Office.Interop.Excel.Range ABaseRange)
		{
			// Resets both header flags on every call, so results from a previous range never carry
			// over.
			Microsoft.Office.Interop.Excel.Range tmp_range = null;
			boHasTableHeader = false;
			boHeadersIsSet = false;
			tmp_range = ABaseRange;


			bool boUseHeader;
			if (adxRangeUtils.HasListObject(ABaseRange))
			{
				object listObject = adxRangeUtils.GetListObject(ABaseRange);
				if (adxListObjectUtils.GetListRowsCount(listObject) > 0) // ListObject contains data
				{
					// boHasTableHeader is set only for tables that contain data rows; for an empty
					// table it stays false even if a header row exists.
					boHasTableHeader = adxListObjectUtils.HasHeaderRow(listObject);
				}

				object tmp_listO = null;
				tmp_listO = adxRangeUtils.GetListObject(ABaseRange);
				// A selection inside a table is always replaced by the full table range, and the
				// table's own header flag is used.
				tmp_range = adxListObjectUtils.Get_Range(tmp_listO);
				boUseHeader = adxListObjectUtils.HasHeaderRow(tmp_listO);
			}
			else
			{
				// For a plain range, Excel's ListHeaderRows guess is used. The row above counts as
				// a header when the range itself has no header row, does not start on row 1, and
				// the range grown one row upward reports exactly one header row. For example,
				// A2:C10 with A1:C10 reporting one header row gives true.
				boUseHeader = (
						  tmp_range.ListHeaderRows == 0
					 &&
						  (tmp_range.Cells[1, 1] as Microsoft.Office.Interop.Excel.Range).Row > 1
					 &&
						  tmp_range.Offset[-1, 0].Resize[tmp_range.Rows.Count + 1, tmp_range.Columns.Count].ListHeaderRows == 1
					 );
			}

			// Reduces to boUseHeader or Excel reporting one header row inside the range itself.
			bool boUseHeaderLater = ((boUseHeader) || (!boUseHeader && tmp_range.ListHeaderRows == 1));
			bool boUseHeaderOriginal = false;
			// The header count saved in the options is honored only when the saved address equals
			// the current base range address.
			if (AdxAddin.OptionsTemp.stRangeAddress == BaseRangeAddress)
			{
				boUseHeaderOriginal = (AdxAddin.OptionsTemp.inHeaderRows == 0 ? false : true);
			}
			// A header row from any of these sources selects one header row; boHeadersIsSet
			// records that headers were switched on.
			if (boUseHeaderLater || boUseHeaderOriginal)
			{
				SetHeaders(1);
				boHeadersIsSet = true;
			}
			else
			{
				SetHeaders(0);
			}
			return tmp_range;
		}

		#endregion
	}

	#endregion Class Wizard
}
