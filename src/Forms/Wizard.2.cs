/*
 * Runs a modal Excel wizard that leads the user from a welcome page through choosing a source
 * range, columns and result options to a finish page that starts the extraction. Execute is the
 * entry point. The static activeForm blocks a second instance, and Execute checks the foreground
 * window, Office version, active sheet, sheet grouping, shared workbook and selection before
 * building the form. Licensing goes through AdxThreadInfo, and Excel's screen, interaction and
 * cursor state are restored afterwards. Forward page moves are validated in
 * pcMain_SelectedPageChanging, then pcMain_SelectedPageChanged prepares the new page. Picking a
 * range hides the wizard while Excel's InputBox is open.
 */
#region <EasyXLS> - Imports
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using Microsoft.Win32;

using AddinExpress.AddIns.Common;
using AddinExpress.AddIns.Common.Windows;
using AddinExpress.AddIns.Common.XL;
using AddinExpress.AddIns.Templates;
using Excel = Microsoft.Office.Interop.Excel;
#endregion
namespace AddinExpress.AddIns.XLExtractRows.Forms
{
  /// <summary>
  /// Add-in Express form for Microsoft Excel
  /// </summary>
  internal partial class Wizard : XtraForm
  {
    /// <summary>
    /// Returns true only when the dialog closes with OK. Warnings are shown in a message box and
    /// aborts end quietly, and both return false. The outer finally disposes the form through the
    /// local wizard variable, because the inner finally has already cleared activeForm.
    /// </summary>
    public static bool Execute(AddinExpress.MSO.ADXAddinModule addinModule)
    {
      // Registers the skin assembly before any form is built, so the wizard can use its skins.
      DevExpress.Skins.SkinManager.Default.RegisterAssembly(typeof(DevExpress.UserSkins.AblebitsSP).Assembly);
      Wizard wizard = null;
      try
      {
        bool boResult = false;
        // A non-null activeForm means a wizard is already open, so a second call returns false
        // instead of opening another.
        if (activeForm != null)
          return false;
        // Outside the debugger, the wizard opens only when the foreground window's class matches
        // the given name, compared without regard to case.
        if (!Debugger.IsAttached && !String.Equals(WinAPI.GetClassName(WinAPI.GetForegroundWindow()), "XLMAIN", StringComparison.InvariantCultureIgnoreCase))
          return false;
        if (!adxOfficeUtils.CheckSupportedOfficeVersion(addinModule, "Extract Data", Consts.msgNotSupportedVersion))
          return false;
        if (!adxWorksheetUtils.IsWorksheet(adxExcelUtils.Application.ActiveSheet))
          return false;
        // Grouped sheets are rejected with a warning; the throw lands in the catch below, which
        // shows the text and returns false.
        if (adxExcelUtils.Application.ActiveWindow != null && adxExcelUtils.Application.ActiveWindow.SelectedSheets.Count > 1)
          throw new EAdxExcelAddinWarning(String.Format("Multiple sheets are selected in workbook \"{0}\".\nFor correct work of the Extract Data please ungroup sheets and run the add-in again.",
                                                        adxExcelUtils.Application.ActiveWorkbook.Name));

        // Both checks can throw warnings. CheckInputData also leaves the cursor as a northwest
        // arrow until the inner finally resets it.
        CheckSharedWorkbook(adxExcelUtils.Application.ActiveWorkbook);
        CheckInputData();

        using (AdxThreadInfo thr = new AdxThreadInfo())
        {
          // Activated copies and trials with days left get the wizard directly. An expired trial
          // (TrialDays below 1) must confirm the trial form with OK first, otherwise Execute
          // returns false.
          if (thr.ActivatedVersion)
            activeForm = new Wizard(thr);
          else if (thr.TrialDays < 1)
          {
            if (thr.ShowTrialForm() == DialogResult.OK)
              activeForm = new Wizard(thr);
            else
            {
              activeForm = null;
              return false;
            }
          }
          else
            activeForm = new Wizard(thr);
          // This local copy survives after activeForm is cleared, so the outer finally can still
          // dispose the form.
          wizard = activeForm;
        }

        try
        {
          boResult = activeForm.ShowDialog() == DialogResult.OK;
          // After a successful run whose result goes to a new workbook, on application version 15
          // or later, a user message is sent to the add-in module window.
          if (boResult && !activeForm.boResultToSameWorkbook && adxExcelUtils.Application.appVersion >= 15)
            AddinModule.CurrentInstance.SendMessage((int)AddinModule.CurrentInstance.uiUserMsg, IntPtr.Zero, IntPtr.Zero);
          return boResult;
        }
        finally
        {
          // Runs whether the dialog succeeded or threw. It clears the reentry guard, resets find
          // options on the active sheet, and turns screen updating, interaction and the default
          // cursor back on.
          activeForm = null;
          adxWorksheetUtils.ResetFindOptions(adxExcelUtils.Application.ActiveSheet as Excel.Worksheet);
          adxExcelUtils.Application.ScreenUpdating = true;
          if (!adxExcelUtils.Application.Interactive)
            adxExcelUtils.Application.Interactive = true;
          adxExcelUtils.Application.Cursor = Excel.XlMousePointer.xlDefault;
        }
      }
      catch (EAdxExcelAddinAbortException)
      {
        return false;
      }
      catch (EAdxExcelAddinWarning ex)
      {
        MessageBoxHtml.Show(ex.Message, "Extract Data", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        return false;
      }
      finally
      {
        if (wizard != null)
        {
          wizard.Dispose();
          wizard = null;
        }
      }
    }

    /// <summary>
    /// Decides from the remaining trial days whether to continue; with a null key or no days left,
    /// the trial form decides. Worked cases: 2 days runs the special offer and returns true; 4 or 5
    /// days returns the trial form's result. At 7 days the offer runs on the start where
    /// StartsCount reads 4, and the count is reset to 0. With more than 10 days the trial form is
    /// shown at most once per day.
    /// </summary>
    private static bool ShowTrialOrSpecialOffer(AdxThreadInfo thr, RegistryKey key)
    {
      if (key != null && thr.TrialDays > 0)
      {
        if (thr.TrialDays <= 10)
        {
          if (thr.TrialDays <= 3)
            specialOffer.Execute();
          else if (thr.TrialDays > 5)
          {
            // StartsCount defaults to 0 when missing and is written back as a DWORD after each
            // start.
            int startsCount = Convert.ToInt32(key.GetValue("StartsCount", 0));
            if (startsCount >= 4)
            {
              specialOffer.Execute();
              startsCount = 0;
            }
            else
              startsCount++;
            key.SetValue("StartsCount", startsCount, RegistryValueKind.DWord);
          }
          else
            return thr.ShowTrialForm() == DialogResult.OK;
        }
        else if (Convert.ToDateTime(key.GetValue("StartedDate", DateTime.Today), CultureInfo.InvariantCulture.DateTimeFormat) != DateTime.Today)
        {
          if (thr.ShowTrialForm() == DialogResult.OK)
          {
            // The date is stored as an invariant-culture string, so the read above parses it the
            // same way under any locale.
            key.SetValue("StartedDate", DateTime.Today.ToString(CultureInfo.InvariantCulture.DateTimeFormat), RegistryValueKind.String);
            return true;
          }
          return false;
        }
        return true;
      }
      return thr.ShowTrialForm() == DialogResult.OK;
    }

    /// <summary>
    /// Stops the wizard with a warning before it opens when the active sheet is protected, or when
    /// the selection is not a range with a readable current region. COM references are released in
    /// finally whatever happens.
    /// </summary>
    private static void CheckInputData()
    {
      Excel.Range selection = null;
      Excel.Range currentRegion = null;
      Excel.Worksheet sheet = null;
      try
      {
        sheet = (Excel.Worksheet)adxExcelUtils.Application.ActiveSheet;
        // The message points to the ribbon location on version 12 or later and to the menu path on
        // older versions.
        if (sheet.ProtectContents)
          throw new EAdxExcelAddinWarning(adxExcelUtils.Application.appVersion >= 12 ?
                                          "You can not use the Extract Data on a protected sheet!\n\nTo unprotect the sheet go to\nReview tab -> Changes group -> Unprotect Sheet button.\nYou may be prompted for a password." :
                                          "You can not use the Extract Data on a protected sheet!\n\nTo unprotect the sheet go to Tools -> Protection -> Unprotect Sheet.\nYou may be prompted for a password.");
        try
        {
          selection = (Excel.Range)adxExcelUtils.Application.Selection;
          // Reading CurrentRegion serves only as a probe; any failure in the cast or the read
          // becomes the same user warning.
          currentRegion = selection.CurrentRegion;
        }
        catch
        {
          throw new EAdxExcelAddinWarning("Extract Data cannot process this selection!\nSelect a single cell within a data range and try again.");
        }
      }
      finally
      {
        adxUtils.ReleaseComObject(sheet);
        adxUtils.ReleaseComObject(selection);
        adxUtils.ReleaseComObject(currentRegion);
        // The cursor is set after the release in every case, including the warning paths.
        adxExcelUtils.Application.Cursor = Excel.XlMousePointer.xlNorthwestArrow;
      }
    }

    #region Initiate local variables
    /// <summary>
    /// Converts the control's screen position into an offset in points from the child window of
    /// Excel's main window found by class name, for placing the InputBox. Pixels become points by
    /// dividing by DPI/72. At 96 DPI the factor is 1.333, so a left edge 300 pixels right of that
    /// window gives Left 225. A bottom edge 300 pixels below its top gives Top (300+5)/1.333 =
    /// 228.75, truncated to 228.
    /// </summary>
    internal void CalcPosition(Control Ctrl, ref WinAPI.RECT R)
    {
      // If the child window is not found, offsets are measured from the values left in R, which
      // are zero for Left and Right.
      R.Left = 0;
      R.Right = 0;
      PointF tmpRes = new PointF(1, 1);

      IntPtr wIntPtr = IntPtr.Zero;
      wIntPtr = WinAPI.FindWindowEx(adxExcelUtils.Application.MainWindowHandle, IntPtr.Zero, "XLDESK", IntPtr.Zero);
      if (wIntPtr != IntPtr.Zero)
        WinAPI.GetWindowRect(wIntPtr, out R);
      
      Graphics g = Ctrl.CreateGraphics();
      try
      {
        tmpRes.X = g.DpiX / 72;
        tmpRes.Y = g.DpiY / 72;
      }
      finally
      {
        g.Dispose();
      }
      WinAPI.RECT wRECT = new WinAPI.RECT();
      WinAPI.GetWindowRect(Ctrl.Handle, out wRECT);
      R.Left = (int)Math.Truncate((wRECT.Left - R.Left) / tmpRes.X);
      // The added 5 pixels place the box just below the control's bottom edge rather than on it.
      R.Top = (int)Math.Truncate((wRECT.Bottom - R.Top + 5) / tmpRes.Y);
    }

    /// <summary>
    /// Shows Excel's range-picking InputBox under AUnderControl and writes the chosen address back
    /// into ARangeAddress. Returns false only on cancel; an empty pick gives an empty string, and
    /// any other return type throws. With ASelectCurrentRegion and no address yet, the default is
    /// the auto-expanded selection. AExternalAddress decides whether the address carries the
    /// workbook and sheet.
    /// </summary>
    internal bool ShowRangeSelectDialog(ref string ARangeAddress, Control AUnderControl, string AMessageText, bool AExternalAddress, bool ASelectCurrentRegion)
    {
      bool tmpRes = true;
      Excel.XlReferenceStyle refStyle = adxExcelUtils.Application.ReferenceStyle;
      if (ASelectCurrentRegion && String.IsNullOrEmpty(ARangeAddress))
      {
        try
        {
          // Any failure while expanding or addressing the selection is reported as the
          // protected-sheet warning.
          ARangeAddress = AutoExpandRange(adxExcelUtils.Application.Selection as Excel.Range).get_AddressLocal(
             true, true, refStyle, false, Type.Missing);
        }
        catch
        {
          //#388261 The Extract Data add-in gives an error
          throw new EAdxExcelAddinWarning(adxExcelUtils.Application.appVersion >= 12 ?
                                          "You can not use the Extract Data on a protected sheet!\n\nTo unprotect the sheet go to\nReview tab -> Changes group -> Unprotect Sheet button.\nYou may be prompted for a password." :
                                          "You can not use the Extract Data on a protected sheet!\n\nTo unprotect the sheet go to Tools -> Protection -> Unprotect Sheet.\nYou may be prompted for a password.");
        }
      }
      adxExcelUtils.Application.Cursor = Excel.XlMousePointer.xlDefault;
      WinAPI.RECT wndRect = new WinAPI.RECT();
      CalcPosition(AUnderControl, ref wndRect);
      // Focus is saved so it can be handed back to the same control once the InputBox closes.
      IntPtr focusHandle = WinAPI.GetFocus();

      //    Application.InputBox visible hiding timer
      System.Timers.Timer hideFormTimer = null;
      object tmpBox = null;
      try
      {
        // The timer polls every 50 ms. SynchronizingObject makes Elapsed run on the form's thread,
        // so it can change Visible from the UI thread.
        hideFormTimer = new System.Timers.Timer(50);
        hideFormTimer.Elapsed += new System.Timers.ElapsedEventHandler(hideFormTimer_Elapsed);
        hideFormTimer.SynchronizingObject = this;
        hideFormTimer.Start();
        // Type 8 makes InputBox return a Range for the picked cells, or the boolean false on
        // cancel; the call blocks until the user closes it.
        tmpBox = adxExcelUtils.Application.InputBox(
          AMessageText,
          "Extract Data for Microsoft Excel",
          ARangeAddress, wndRect.Left, wndRect.Top, Type.Missing, Type.Missing, 8);
      }
      finally
      {
        // Runs even if InputBox throws: the timer is disposed, the wizard is shown again with its
        // earlier focus, and Excel's main window is disabled again.
        if (hideFormTimer != null)
          hideFormTimer.Dispose();
        Visible = true;
        WinAPI.SetFocus(focusHandle);
        WinAPI.EnableWindow(adxExcelUtils.Application.MainWindowHandle, false);
        adxExcelUtils.Application.Cursor = Excel.XlMousePointer.xlNorthwestArrow;
      }

      if (tmpBox is Excel.Range)
      {
        Excel.Range tmpRange = tmpBox as Excel.Range;
        if (tmpRange != null)
          try
          {
            // A range with zero rows and zero columns counts as no selection and clears the
            // address.
            if (tmpRange.Rows.Count == 0 && tmpRange.Columns.Count == 0)
              ARangeAddress = "";
            else
              ARangeAddress = tmpRange.get_AddressLocal(true, true, refStyle,
                AExternalAddress, Type.Missing);
          }
          finally
          {
            // The picked range is released after its address is read, whatever the outcome.
            adxUtils.ReleaseComObject(tmpRange);
          }
      }
      else if (tmpBox is bool && (bool)tmpBox == false)
        tmpRes = false;
      else
        throw new EAdxExcelAddinException("Application.InputBox has returned value of unexpected type.");
      return tmpRes;
    }

    /// <summary>
    /// Hides the wizard once the active window's class matches the given dialog class name, then
    /// stops polling so the hide happens once per InputBox.
    /// </summary>
    private void hideFormTimer_Elapsed(object sender, ElapsedEventArgs e)
    {

      if (String.Equals(WinAPI.GetClassName(WinAPI.GetActiveWindow()), "bosa_sdm_XL9", StringComparison.InvariantCultureIgnoreCase))
      {
        (sender as System.Timers.Timer).Stop();
        Visible = false;
      }
    }
    #endregion

    #region --- Private event handlers ---

    private void internalNextClick(object sender, System.EventArgs e)
    {
      GotoNextPage();
    }

    /// <summary>
    /// The button's action is whatever btnNextClickHandler holds; when it is null the click does
    /// nothing.
    /// </summary>
    private void btnNext_Click(object sender, System.EventArgs e)
    {
      if (btnNextClickHandler != null)
        btnNextClickHandler(sender, e);
    }

    private void internalBackClick(object sender, System.EventArgs e)
    {
      GotoPrevPage();
    }

    private void btnBack_Click(object sender, System.EventArgs e)
    {
      if (btnBackClickHandler != null)
        btnBackClickHandler(sender, e);
    }

    /// <summary>
    /// Stopping is honoured only while the finish page is shown; elsewhere the click is ignored.
    /// </summary>
    private void btnStop_Click(object sender, System.EventArgs e)
    {
      if (pcMain.SelectedTabPage == tsFinish)
      {
        l2c.StopExecuting();
      }
    }

    private void internalFinishClick(object sender, System.EventArgs e)
    {
      Processdata();
    }

    private void btnFinish_Click(object sender, System.EventArgs e)
    {
      if (btnFinishClickHandler != null)
        btnFinishClickHandler(sender, e);
    }

    /// <summary>
    /// Starts the link's data through the shell; links without data do nothing.
    /// </summary>
    private void lblHomePage_LinkClicked(System.Object sender, LinkLabelLinkClickedEventArgs e)
    {
      if (e.Link.LinkData != null)
        Process.Start((string)e.Link.LinkData);
    }

    private void ShowHelp()
    {
      adxHtmlHelp.ShowHelp(Consts.ProductHelpFilePath);
    }

    /// <summary>
    /// Opens the purchase page through the shell, which hands the address to the default handler.
    /// </summary>
    private static void ShowBuyProductPage()
    {
      Process.Start("http://www.ixnenex.com/purchase/index.php?r1=purchase&r2=xl-rows-to-columns&r3=about");
    }

    private void btnBuyNow_Click(object sender, System.EventArgs e)
    {
      ShowBuyProductPage();
    }

    private void btnEnterCode_Click(object sender, System.EventArgs e)
    {
      ActivateProduct();
    }
    #endregion

    #region --- Support private procedures ---
    /// <summary>
    /// Refreshing addin title with navigation step name
    /// </summary>
    /// <param name="ASelectedPage">Selected page of the add-in dialog</param>
    private void Wizard_RefreshCaption(DevExpress.XtraTab.XtraTabPage ASelectedPage)
    {
      // Aligns the step indicator image vertically with the label mapped to the page in
      // arrTabPageLabels; pages with no label there leave it in place.
      DevExpress.XtraEditors.LabelControl tmp = arrTabPageLabels[ASelectedPage] as DevExpress.XtraEditors.LabelControl;
      if (tmp != null)
      {
        StepNamesPanel.SuspendLayout();
        CurrentStepIndicatorImage.Location = new System.Drawing.Point(CurrentStepIndicatorImage.Location.X, tmp.Location.Y);
        StepNamesPanel.ResumeLayout(false);
      }

      // The caption choice relies on page TabIndex order. Pages strictly between the welcome and
      // result-options pages show their own text, result options shows Final step, and any later
      // page shows the bare name.
      if (ASelectedPage == tsWelcome)
      {
        Text = String.Format("{0}{1}", Consts.ProductNameWithCollectionName, "");
      }
      else if (ASelectedPage.TabIndex > tsWelcome.TabIndex && ASelectedPage.TabIndex < tsResultOptions.TabIndex)
        Text = String.Format("{0}: {1}", "Extract Data for Microsoft Excel", ASelectedPage.Text) ?? "";
      else if (ASelectedPage == tsResultOptions)
        Text = String.Format("{0}: Final step", "Extract Data for Microsoft Excel") ?? "";
      else
        Text = String.Format("{0}{1}", "Extract Data for Microsoft Excel", "");
    }

    /// <summary>
    /// Sets both option levels from one choice. boGroup checks the group option and enables group
    /// controls while disabling row controls. boMultiple picks the multi variant in both groups.
    /// inGroupIndex is one-based and 0 leaves the combo unchanged, so 2 selects combo index 1.
    /// </summary>
    private void SetActions(bool boGroup, int inGroupIndex, bool boMultiple)
    {
      chLevel1_Group.EditValue = boGroup;
      chLevel1_Row.EditValue = !boGroup;
      comboGroup.Enabled = boGroup;
      chLevel2_GroupOne.Enabled = boGroup;
      chLevel2_GroupMulti.Enabled = boGroup;
      chLevel2_RowOne.Enabled = !boGroup;
      chLevel2_RowMulti.Enabled = !boGroup;
      chLevel2_GroupOne.EditValue = !boMultiple;
      chLevel2_GroupMulti.EditValue = boMultiple;
      chLevel2_RowOne.EditValue = !boMultiple;
      chLevel2_RowMulti.EditValue = boMultiple;
      if (inGroupIndex > 0)
        comboGroup.SelectedIndex = inGroupIndex - 1;
    }

    /// <summary>
    /// Enables group or row controls in the same way as SetActions, but leaves every checked value
    /// as it is.
    /// </summary>
    private void SetActions4Groups(bool boGroup)
    {
      comboGroup.Enabled = boGroup;
      chLevel2_GroupOne.Enabled = boGroup;
      chLevel2_GroupMulti.Enabled = boGroup;
      chLevel2_RowOne.Enabled = !boGroup;
      chLevel2_RowMulti.Enabled = !boGroup;
    }
    #endregion
    /// <summary>
    /// Clicking gives the clicked control keyboard focus.
    /// </summary>
    private void tblDisplayColumns_MouseClick(object sender, MouseEventArgs e)
    {
      (sender as Control).Focus();
    }

    /// <summary>
    /// Prepares the page being entered, after pcMain_SelectedPageChanging has accepted the move.
    /// The caption is refreshed first and the buttons last.
    /// </summary>
    private void pcMain_SelectedPageChanged(object sender, DevExpress.XtraTab.TabPageChangedEventArgs e)
    {
      Wizard_RefreshCaption(e.Page);

      if (e.Page != tsWelcome)
      {
        if (e.Page == tsSelectFirstRange)
        {
          // Only an empty range box is filled automatically, so an address the user typed or
          // picked is kept on returning to this page.
          if (string.IsNullOrEmpty(edFirstRange.Text))
          {
            //#388261 The Extract Data add-in gives an error
            if ((adxExcelUtils.Application.ActiveSheet as Excel.Worksheet).ProtectContents)
              throw new EAdxExcelAddinWarning(adxExcelUtils.Application.appVersion >= 12 ?
                                              "You can not use the Extract Data on a protected sheet!\n\nTo unprotect the sheet go to\nReview tab -> Changes group -> Unprotect Sheet button.\nYou may be prompted for a password." :
                                              "You can not use the Extract Data on a protected sheet!\n\nTo unprotect the sheet go to Tools -> Protection -> Unprotect Sheet.\nYou may be prompted for a password.");

            Excel.Range tmpRange = null;
            Excel.Range CellSelection = null;
            try
            {
              CellSelection = adxExcelUtils.Application.Selection as Excel.Range;
              tmpRange = AutoExpandRange(CellSelection);
              edFirstRange.Text = tmpRange.get_AddressLocal(true, true, adxExcelUtils.Application.ReferenceStyle);
              tmpRange.Select();
              // The filtered-only panel is shown only when the expanded range is filtered.
              ProcessFilteredOnlyPanel.Visible = tmpRange.IsRangeFiltered();

            }
            finally
            {
              // When AutoExpandRange returned the selection object itself, it is released once
              // through tmpRange rather than twice.
              if (CellSelection != tmpRange)
                adxUtils.ReleaseComObject(CellSelection);
              adxUtils.ReleaseComObject(tmpRange);
              tmpRange = null;
              adxExcelUtils.Application.Cursor = Excel.XlMousePointer.xlNorthwestArrow;
            }
          }
          //#388263 Extract Data: range gets select each time when I go to Finish step
          else if (l2c.rangeSource != null)
            l2c.rangeSource.RangeSelect();

          ActiveControl = edFirstRange;
        }
        else if (e.Page == tsDisplayColumns)
        {
          // Controls are set up only when arriving from the range page, so coming back from later
          // pages keeps the user's edits.
          if (e.PrevPage == tsSelectFirstRange)
          {
            // boInitControlsDone makes the defaults from l2c load once per wizard.
            if (!boInitControlsDone)
            {
              boInitControlsDone = true;
              SetActions(l2c.boGroup, 0, l2c.boToMultipleSheets);
              chDestBookNew.Checked = !l2c.boToSameWorkbook;
              chDestBookCurrent.Checked = l2c.boToSameWorkbook;
              checkShowHeaders.Checked = l2c.boShowColNames;
              checkSkipEmpty.Checked = l2c.boSkipEmptyCells;
              checkAutoFit.Checked = l2c.boAutoFitColumns;
            }
            BaseRangeAddress = edFirstRange.Text;
            // The column tree is rebuilt only when the address differs from the last one used, so
            // column choices survive when the range is unchanged.
            if (BaseRangeAddress_old != BaseRangeAddress)
            {
              BaseRangeAddress_old = BaseRangeAddress;
              FillTreeListColumns();
            }
            SelectRahgeWithoutHeaders();
          }
        }
        else if (e.Page == tsKeyColumns)
        {
        }
        else if (e.Page == tsResultOptions)
        {
          // In group mode the skip-empty option is hidden. In row mode it shows, and the naming
          // controls appear only when the multiple-row result is checked.
          bool boGroup = (bool)chLevel1_Group.EditValue;
          bool boSkipEmpty = false;
          if (boGroup)
          {
            checkSkipEmpty.Visible = false;
          }
          else
          {
            checkSkipEmpty.Visible = true;
            if (chLevel2_RowMulti.Checked)
              boSkipEmpty = true;
          }

          // The in_*_Y fields hold the full layout positions. When naming is hidden, formatting
          // moves up to the naming label's place. The check boxes then stack from
          // lblOptionsNaming_1 at the gap between the stored AutoFit and ShowHeaders positions;
          // stored 40 and 64 give a step of 24. ShowHeaders is skipped when it is hidden.
          if (boSkipEmpty)
          {
            lblOptionsNaming.Visible = true;
            lblOptionsNaming_1.Visible = true;
            comboName.Visible = true;
            lblOptionsFormatting.Location = new System.Drawing.Point(lblOptionsFormatting.Location.X, in_lblOptionsFormatting_Y);
            checkShowHeaders.Location = new System.Drawing.Point(checkShowHeaders.Location.X, in_checkShowHeaders_Y);
            checkAutoFit.Location = new System.Drawing.Point(checkAutoFit.Location.X, in_checkAutoFit_Y);
            checkSkipEmpty.Location = new System.Drawing.Point(checkSkipEmpty.Location.X, in_checkSkipEmpty_Y);
          }
          else
          {
            lblOptionsNaming.Visible = false;
            lblOptionsNaming_1.Visible = false;
            comboName.Visible = false;
            lblOptionsFormatting.Location = new System.Drawing.Point(lblOptionsFormatting.Location.X, lblOptionsNaming.Location.Y);
            int inStep = in_checkAutoFit_Y - in_checkShowHeaders_Y;
            if (checkShowHeaders.Visible)
            {
              checkShowHeaders.Location = new System.Drawing.Point(checkShowHeaders.Location.X, lblOptionsNaming_1.Location.Y);
              checkAutoFit.Location = new System.Drawing.Point(checkAutoFit.Location.X, checkShowHeaders.Location.Y + inStep);
              checkSkipEmpty.Location = new System.Drawing.Point(checkSkipEmpty.Location.X, checkAutoFit.Location.Y + inStep);
            }
            else
            {
              checkAutoFit.Location = new System.Drawing.Point(checkShowHeaders.Location.X, lblOptionsNaming_1.Location.Y);
              checkSkipEmpty.Location = new System.Drawing.Point(checkAutoFit.Location.X, checkAutoFit.Location.Y + inStep);
            }
          }
        }
        else if (e.Page == tsFinish)
        {
          // The summary is rebuilt on every visit, so it reflects the current control states.
          FillSettingsText();
        }
      }

      RefreshButtons();
    }

    /// <summary>
    /// Validates the page being left, and only on forward moves; going back is never blocked. A
    /// failure focuses the offending control and cancels the change. Warnings and invalid ranges
    /// get a message, and other errors also cancel and are rethrown.
    /// </summary>
    private void pcMain_SelectedPageChanging(object sender, DevExpress.XtraTab.TabPageChangingEventArgs e)
    {
      bool boIsNextPage = e.Page.TabIndex > e.PrevPage.TabIndex;
      if (!boIsNextPage)
        return;

      Control ctrlInError = null;
      try
      {
        //LEAVING {e.PrevPage}
        if (e.PrevPage != tsWelcome)
        {
          if (e.PrevPage == tsSelectFirstRange)
          {
            ctrlInError = edFirstRange;
            Excel.Range tmpRange = null;
            try
            {
              // Parses the typed local address and checks it as a source range; either call can
              // throw, which cancels the move below.
              tmpRange = edFirstRange.Text.RangeByAddressLocal();
              ValidateSourceRange(tmpRange);

              BaseRangeAddress = edFirstRange.Text;

              // BaseRangeAddress_old is updated only later in SelectedPageChanged. A new address
              // therefore sets the base range here, and the same comparison there rebuilds the
              // column tree.
              if (BaseRangeAddress_old != BaseRangeAddress)
              {

                // SetBaseRange's result replaces tmpRange, so the range that is selected and then
                // released is the adjusted one.
                tmpRange = SetBaseRange(tmpRange);
                tmpRange.Select();
              }
            }
            finally
            {
              adxUtils.ReleaseComObject(tmpRange);
              tmpRange = null;
              adxExcelUtils.Application.Cursor = Excel.XlMousePointer.xlNorthwestArrow;
            }
          }
          else if (e.PrevPage == tsDisplayColumns)
          { }
          else if (e.PrevPage == tsKeyColumns)
          { }
          else if (e.PrevPage == tsResultOptions)
          { }
          else if (e.PrevPage == tsFinish)
          { }
        }

      }
      catch (EAdxExcelAddinException ex)
      {
        if (ctrlInError != null)
        {
          ActiveControl = ctrlInError;
          // A ButtonEdit gets its text selected for retyping; a TreeList with no focused node gets
          // its first node selected and focused.
          if (ctrlInError is DevExpress.XtraEditors.ButtonEdit)
          {
            DevExpress.XtraEditors.ButtonEdit ctrl = ctrlInError as DevExpress.XtraEditors.ButtonEdit;
            ctrl.SelectAll();
          }
          else if (ctrlInError is DevExpress.XtraTreeList.TreeList)
          {
            DevExpress.XtraTreeList.TreeList ctrl = ctrlInError as DevExpress.XtraTreeList.TreeList;
            if (ctrl.FocusedNode == null)
            {
              ctrl.Nodes.FirstNode.Selected = true;
              ctrl.FocusedNode = ctrl.Nodes.FirstNode;
            }
          }
        }
        e.Cancel = true;

        // Only warnings and RangeIsNotValid utility errors become messages; any other add-in
        // exception escapes after the move is cancelled.
        if (ex is EAdxExcelAddinWarning)
          MessageBoxHtml.Show(ex.Message, "Extract Data for Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        else if (ex is EAdxExcelUtilsException && (ex as EAdxExcelUtilsException).ErrorCode == (int)EAdxExcelUtilsException.ExUtilsErrorCode.RangeIsNotValid)
          MessageBoxHtml.Show("Please select the valid range.", "Extract Data for Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        else
          throw;
      }
      catch (Exception)
      {
        e.Cancel = true;
        throw;
      }
    }

    /// <summary>
    /// Builds the finish-page summary from the checked options' own captions, one setting per line.
    /// For example, row mode with one result, a new workbook and only AutoFit checked gives these
    /// lines: the region, the row caption, the row-one caption, Destination with the new-book
    /// caption, and Options with the AutoFit caption alone.
    /// </summary>
    private void FillSettingsText()
    {
      string str = string.Empty;
      str = "Region: '" + edFirstRange.Text + "'\r\n";

      string tmp;
      string tmp1;

      //Level 1
      if (chLevel1_Group.Checked)
      {
        tmp = chLevel1_Group.Text + " '" + comboGroup.Text + "'";
        if (chLevel2_GroupOne.Checked)
          tmp1 = chLevel2_GroupOne.Text;
        else
          tmp1 = chLevel2_GroupMulti.Text;
      }
      else
      {
        tmp = chLevel1_Row.Text;
        if (chLevel2_RowOne.Checked)
          tmp1 = chLevel2_RowOne.Text;
        else
          tmp1 = chLevel2_RowMulti.Text + " named by '" + comboName.Text + "'";
      }

      str += tmp + "\r\n" + tmp1 + "\r\n";

      if (chDestBookNew.Checked)
        tmp = chDestBookNew.Text;
      else
        tmp = chDestBookCurrent.Text;

      str += "Destination: " + tmp + "\r\n";

      // Options are joined with a comma and space. Skip-empty counts only while visible, so a
      // hidden but checked box in group mode is left out.
      tmp = string.Empty;
      if (checkShowHeaders.Checked)
        tmp = checkShowHeaders.Text;
      if (checkAutoFit.Checked)
      {
        if (tmp != string.Empty)
          tmp += ", ";
        tmp += checkAutoFit.Text;
      }
      if (checkSkipEmpty.Visible && checkSkipEmpty.Checked)
      {
        if (tmp != string.Empty)
          tmp += ", ";
        tmp += checkSkipEmpty.Text;
      }
      str += "Options: " + tmp;

      ((Control)lblSingleRangeKeyColumns).Text = str;
    }
  }
}
