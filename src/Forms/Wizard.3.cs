/*
 * Drives the range-and-columns pages of a DevExpress wizard form that extracts rows from an Excel
 * range into new sheets or workbooks. A master range comes from the range box or the stored base
 * address. It is normalized to a table or auto-expanded block, checked by ValidateSourceRange, and
 * its visible cells and columns are loaded into l2c and shown as checkable nodes in
 * tblDisplayColumns. The user's ticks, header choice, grouping and destination options are copied
 * back into l2c by GetControlsData before StartExtract runs l2c.Execute with a progress callback.
 * Persistent flags go through AppOptions, while the range address, header rows and column choices
 * are kept in AdxAddin.OptionsTemp. Every Excel COM object taken in a method is passed to
 * adxUtils.ReleaseComObject in a finally block.
 */
namespace AddinExpress.AddIns.XLExtractRows.Forms
{
    using AddinExpress.AddIns.Common;
    using AddinExpress.AddIns.Common.XL;
    using AddinExpress.XL;
    using DevExpress.Utils;
    using DevExpress.XtraBars;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraTab;
    using DevExpress.XtraTreeList;
    using DevExpress.XtraTreeList.ViewInfo;
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;
    using Excel = Microsoft.Office.Interop.Excel;

    internal partial class Wizard : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Range-box button handler: lets the user pick a range, expands it with AutoExpandRange,
        /// selects it in Excel and writes its absolute local address back into the box. Add-in
        /// warnings and utility error code 3 become message boxes, and any other error is rethrown.
        /// </summary>
        private void RangeInputbox_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            ButtonEdit edit = sender as ButtonEdit;
            string address = string.Empty;
            string message = string.Empty;
            bool local = false;
            bool colums = true;
            address = edit.Text;
            // local and colums are passed to ShowRangeSelectDialog and also used as the external
            // flag when the address is written back, so the address is written without a workbook
            // prefix.
            message = "Select the Master Table.\n" + "It should contain one block of contiguous cells and at least two rows.";
            local = false;
            colums = true;
            Excel.Range arg = null;
            try
            {
                if (ShowRangeSelectDialog(ref address, edit, message, local, colums))
                {
                    arg = AddinExpress.AddIns.Common.XL.adxRangeUtils.RangeByAddressLocal(address);
                    arg = this.AutoExpandRange(arg);
                    AddinExpress.AddIns.Common.XL.adxRangeUtils.RangeSelect(arg);
                    // The address is rebuilt in the application's current reference style (A1 or
                    // R1C1), so the box always shows the same string form that GetBaseDataRange
                    // later stores in BaseRangeAddress.
                    edit.Text = arg.get_AddressLocal(true, true, AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.ReferenceStyle, local, Type.Missing);
                    edit.SelectAll();
                }
            }
            catch (EAdxExcelAddinException exception)
            {
                if (exception is EAdxExcelAddinWarning)
                {
                    MessageBoxHtml.Show(exception.Message, "Extract Data for Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else if ((exception is EAdxExcelUtilsException) && ((exception as EAdxExcelUtilsException).ErrorCode == 3))
                {
                    MessageBoxHtml.Show("Please select the valid range.", "Extract Data for Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // arg is released whether or not the dialog was accepted; it stays null when the
                // user cancels, and the release call is made anyway.
                adxUtils.ReleaseComObject(arg);
                arg = null;
            }
        }

        private void btnAbout_ItemClick(object sender, ItemClickEventArgs e)
        {
            // One AdxThreadInfo serves both the about form and UpdateInfoPanelsState, so the info
            // panels are refreshed from the state the about form left behind before the object is
            // disposed.
            using (AdxThreadInfo info = new AdxThreadInfo())
            {
                info.ShowAboutForm(this.pcMain.SelectedTabPage);
                this.UpdateInfoPanelsState(info);
            }
        }

        private void btnHelp_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.ShowHelp();
        }

        private void btnSupport_ItemClick(object sender, ItemClickEventArgs e)
        {
            using (AdxThreadInfo info = new AdxThreadInfo())
            {
                // Process.Start receives whatever string GenerateSupportMail builds and hands it
                // to the shell for opening.
                Process.Start(info.GenerateSupportMail());
            }
        }

        private void btnReg_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.ActivateProduct();
        }

        /// <summary>
        /// Persists options in two places: the six output flags go to AppOptions, which
        /// LoadFormOptions reads back, and the range-specific state goes to OptionsTemp. It must
        /// run while l2c is still set, which is why StartExtract calls it before it may clear l2c.
        /// </summary>
        protected void SaveFormOptions()
        {
            new AppOptions { boGroup = this.l2c.boGroup, boShowNames = this.l2c.boShowColNames, boSkipEmptyCells = this.l2c.boSkipEmptyCells, boAutoFitColumns = this.l2c.boAutoFitColumns, boToSameWorkbook = this.l2c.boToSameWorkbook, boToMultipleSheets = this.l2c.boToMultipleSheets }.Save();
            // The stored address is what FillTreeListColumns compares with BaseRangeAddress to
            // decide whether the saved column choices apply to the current range.
            this.AdxAddin.OptionsTemp.stRangeAddress = this.BaseRangeAddress;
            this.AdxAddin.OptionsTemp.inHeaderRows = this.l2c.inHeaderRows;
            this.AdxAddin.OptionsTemp.SaveListColumnsOff(this.l2c.SourceColumns);
            this.AdxAddin.OptionsTemp.SetColumnIndex(this.l2c.SourceColumns, this.l2c.inColumnIndex);
        }

        /// <summary>
        /// Restores only the six AppOptions flags into l2c; unchecked columns and the key column
        /// index come back later through OptionsTemp in FillTreeListColumns.
        /// </summary>
        protected void LoadFormOptions()
        {
            AppOptions options = new AppOptions();
            options.Load();
            this.l2c.boGroup = options.boGroup;
            this.l2c.boShowColNames = options.boShowNames;
            this.l2c.boSkipEmptyCells = options.boSkipEmptyCells;
            this.l2c.boAutoFitColumns = options.boAutoFitColumns;
            this.l2c.boToSameWorkbook = options.boToSameWorkbook;
            this.l2c.boToMultipleSheets = options.boToMultipleSheets;
        }

        /// <summary>
        /// Rebuilds the column list from the base range: it cancels the dialog on an empty range,
        /// otherwise loads visible cells into l2c, restores saved column choices when the range is
        /// unchanged, and fills the tree and combo boxes.
        /// </summary>
        private void FillTreeListColumns()
        {
            this.tblDisplayColumns.Nodes.Clear();
            try
            {
                this.rangeExtractRows = this.GetBaseDataRange();
                if (adxRangeUtils.IsEmptyValuesRange(this.rangeExtractRows))
                {
                    MessageBox.Show("The Extract Data cannot process the selected range.\nPlease, make sure the selection contains any data and try again.");
                    // Setting DialogResult closes the modal wizard, so no columns are loaded for
                    // an empty selection.
                    base.DialogResult = DialogResult.Cancel;
                }
                else
                {
                    // Only visible cells are handed to the extractor, so rows hidden by filters
                    // are not extracted.
                    this.l2c.rangeSource = this.rangeExtractRows.SpecialCells(Excel.XlCellType.xlCellTypeVisible, Missing.Value);
                    this.l2c.inHeaderRows = this.GetHeaders();
                    // InitColumnsList runs after inHeaderRows is set, and the column names it
                    // builds in SourceColumns are read by FillColumnNames below.
                    this.l2c.InitColumnsList();
                    if (this.AdxAddin.OptionsTemp.stRangeAddress == this.BaseRangeAddress)
                    {
                        this.AdxAddin.OptionsTemp.LoadListColumnsOff(this.l2c.SourceColumns);
                        if (this.AdxAddin.OptionsTemp.stColumn != null)
                        {
                            // inColumnIndex is one-based; combo boxes subtract 1 from it and
                            // GetControlsData adds 1 to SelectedIndex, so this +1 keeps the saved
                            // value in the same convention.
                            this.l2c.inColumnIndex = this.AdxAddin.OptionsTemp.GetColumnIndex(this.l2c.SourceColumns) + 1;
                        }
                    }
                    this.FillColumnNames();
                    this.RefreshItemsCountLabels();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Converts cell values that may be null into text, giving an empty string for null so the
        /// callers can test for a missing name with a simple comparison.
        /// </summary>
        private string Object2String(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            return obj.ToString();
        }

        /// <summary>
        /// Rebuilds tree nodes from SourceColumns in list order, one node per column with its use
        /// flag, display name and first-row value. It then refills both combo boxes from the same
        /// names.
        /// </summary>
        private void FillColumnNames()
        {
            // BeginUnboundLoad/EndUnboundLoad batch the node changes, and the finally block keeps
            // the tree from staying locked if a node append throws.
            this.tblDisplayColumns.BeginUnboundLoad();
            try
            {
                string str;
                this.tblDisplayColumns.Nodes.Clear();
                if (this.l2c.inHeaderRows == 0)
                {
                    str = "Column {0}";
                }
                else
                {
                    // Parentheses mark a generated name when a header row was expected but the
                    // cell was empty. For example, with headers on and an empty name, the label is
                    // "(Column X)" where X is the column's stColumn value; without headers it is
                    // "Column X".
                    str = "(Column {0})";
                }
                for (int i = 0; i < this.l2c.SourceColumns.Count; i++)
                {
                    string stName = this.Object2String(this.l2c.SourceColumns[i].stName);
                    if (stName == "")
                    {
                        stName = string.Format(str, this.l2c.SourceColumns[i].stColumn);
                    }
                    // Nodes are appended in SourceColumns order; SetUse4SourceColumns relies on
                    // this to map node.Id back to the SourceColumns index.
                    this.tblDisplayColumns.AppendNode(new object[] { this.l2c.SourceColumns[i].boUse, stName, this.Object2String(this.l2c.SourceColumns[i].stFirstRowValue) }, -1);
                }
            }
            finally
            {
                this.tblDisplayColumns.EndUnboundLoad();
            }
            this.FillColumnNames4ComboBox(this.comboGroup);
            this.FillColumnNames4ComboBox(this.comboName);
        }

        /// <summary>
        /// Shows the number of ticked columns and enables Next only when at least one column is
        /// ticked.
        /// </summary>
        private void RefreshItemsCountLabels()
        {
            int keyColumnsSSR_CheckedCount = this.GetKeyColumnsSSR_CheckedCount();
            this.btnNext.Enabled = keyColumnsSSR_CheckedCount > 0;
            this.lblSelectedCount.Text = keyColumnsSSR_CheckedCount.ToString();
        }

        /// <summary>
        /// Counts nodes whose checkbox cell holds true by casting each stored value to bool.
        /// </summary>
        private int GetKeyColumnsSSR_CheckedCount()
        {
            int num = 0;
            for (int i = 0; i < this.tblDisplayColumns.Nodes.Count; i++)
            {
                if ((bool) this.tblDisplayColumns.Nodes[i].GetValue(this.CheckboxColumn))
                {
                    num++;
                }
            }
            return num;
        }

        /// <summary>
        /// Shared handler for the Select All and Clear All buttons; the sender decides which state
        /// is applied.
        /// </summary>
        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            if (sender == this.btnSelectAll)
            {
                this.SetAllKeyColumnsCheckedState(true);
            }
            else if (sender == this.btnClearAll)
            {
                this.SetAllKeyColumnsCheckedState(false);
            }
        }

        /// <summary>
        /// Writes the same checkbox value into every node inside an unbound-load batch, then
        /// refreshes the counter once. The header checkbox reuses this to toggle all columns.
        /// </summary>
        private void SetAllKeyColumnsCheckedState(bool AChecked)
        {
            this.tblDisplayColumns.BeginUnboundLoad();
            for (int i = 0; i < this.tblDisplayColumns.Nodes.Count; i++)
            {
                this.tblDisplayColumns.Nodes[i].SetValue(this.CheckboxColumn, AChecked);
            }
            this.tblDisplayColumns.EndUnboundLoad();
            this.RefreshItemsCountLabels();
        }

        /// <summary>
        /// Toggles the stored checkbox value from the node's current value rather than taking the
        /// edited value, then recounts, so the Next button and counter follow each click.
        /// </summary>
        private void tblDisplayColumns_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if ((e.Column == this.CheckboxColumn) && (e.Node != null))
            {
                bool flag = !((bool) e.Node.GetValue(this.CheckboxColumn));
                e.Node.SetValue(this.CheckboxColumn, flag);
                this.RefreshItemsCountLabels();
            }
        }

        /// <summary>
        /// Progress callback given to l2c; Update forces an immediate repaint of the bar after each
        /// step.
        /// </summary>
        private void ProgressBarStepPerform()
        {
            this.pbSearch.PerformStep();
            this.pbSearch.Update();
        }

        /// <summary>
        /// Copies the UI into l2c, sizes the progress bar and runs the extraction with Excel screen
        /// updating off. It then saves options and drops l2c when Execute reports false through its
        /// out flag.
        /// </summary>
        private void StartExtract()
        {
            bool flag = false;
            this.GetControlsData();
            this.pbSearch.Properties.Step = 1;
            this.pbSearch.Properties.PercentView = true;
            this.pbSearch.Properties.Minimum = 0;
            // Integer division: one bar step covers inSkipProgressBarChange source rows. For
            // example, 1000 rows with a step of 10 gives a maximum of 100.
            this.pbSearch.Properties.Maximum = this.l2c.inSourceRows / this.l2c.inSkipProgressBarChange;
            this.l2c.ProgressBarStepProc = new DelegateProgressBarStep(this.ProgressBarStepPerform);
            this.AdxAddin.ExcelApp.ScreenUpdating = false;
            try
            {
                this.l2c.Execute(out flag);
                this.RestoreBackStartingSelection();
            }
            finally
            {
                // The finally block restores screen updating and detaches the callback even if
                // Execute throws. In that case SaveFormOptions is not reached.
                this.AdxAddin.ExcelApp.ScreenUpdating = true;
                this.l2c.ProgressBarStepProc = null;
            }
            // Must come before l2c is set to null, because SaveFormOptions reads l2c.
            this.SaveFormOptions();
            if (!flag)
            {
                this.l2c = null;
            }
        }

        /// <summary>
        /// Reselects StartingRange on its own sheet, then reactivates whichever sheet was active
        /// when the method began, since Excel can only select a range on the active sheet.
        /// </summary>
        private void RestoreBackStartingSelection()
        {
            Excel.Worksheet activeSheet = null;
            Excel.Worksheet worksheet2 = null;
            try
            {
                activeSheet = (Excel.Worksheet) AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.ActiveSheet;
                worksheet2 = this.StartingRange.Worksheet;
                adxWorksheetUtils.Activate(worksheet2);
                this.StartingRange.Select();
                adxWorksheetUtils.Activate(activeSheet);
            }
            finally
            {
                adxUtils.ReleaseComObject(activeSheet);
                adxUtils.ReleaseComObject(worksheet2);
            }
        }

        /// <summary>
        /// Header checkbox handler: the current ticks are saved into SourceColumns before
        /// FillColumnNames rebuilds the nodes from SourceColumns, otherwise changing the header
        /// option would reset the user's column choices.
        /// </summary>
        private void checkHeaders_Changed(object sender, EventArgs e)
        {
            this.l2c.inHeaderRows = this.GetHeaders();
            this.SetUse4SourceColumns();
            this.FillColumnNames();
            if (this.l2c.rangeSource != null)
            {
                this.SelectRahgeWithoutHeaders();
            }
        }

        /// <summary>
        /// Selects the data rows of rangeExtractRows below the header. For example, a 10-row range
        /// with one header row is resized to 9 rows and shifted down by 1, selecting rows 2 to 10
        /// of the range. With no rows left after the header, nothing is selected.
        /// </summary>
        private void SelectRahgeWithoutHeaders()
        {
            Excel.Range dataRange = this.rangeExtractRows;
            if ((adxRangeUtils.RowsCount(dataRange) - this.l2c.inHeaderRows) > 0)
            {
                Excel.Range resizedRange = dataRange.Resize[adxRangeUtils.RowsCount(dataRange) - this.l2c.inHeaderRows, adxRangeUtils.ColumnsCount(dataRange)];
                dataRange = resizedRange.Offset[this.l2c.inHeaderRows, 0];
                adxUtils.ReleaseComObject(resizedRange);
                adxRangeUtils.RangeSelect(dataRange);
            }
            adxUtils.ReleaseComObject(dataRange);
        }

        /// <summary>
        /// Sets the header checkbox from a header row count, where any nonzero count means checked.
        /// The box is disabled when boHasTableHeader is set, so the user cannot change the header
        /// option then.
        /// </summary>
        private void SetHeaders(int inHeaderRows)
        {
            if (inHeaderRows == 0)
            {
                this.checkHeaders.EditValue = false;
            }
            else
            {
                this.checkHeaders.EditValue = true;
            }
            this.checkHeaders.Enabled = !this.boHasTableHeader;
        }

        /// <summary>
        /// Header rows are only ever 0 or 1 here, following the checkbox.
        /// </summary>
        private int GetHeaders()
        {
            if (!this.checkHeaders.Checked)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Refills a combo box with the same column labels as the tree. It restores the previous
        /// selection if there was one; otherwise it picks the first column when no column was
        /// saved, or the saved one-based inColumnIndex minus 1.
        /// </summary>
        private void FillColumnNames4ComboBox(ComboBoxEdit cbx)
        {
            string str;
            if (this.l2c.inHeaderRows == 0)
            {
                str = "Column {0}";
            }
            else
            {
                str = "(Column {0})";
            }
            int selectedIndex = cbx.SelectedIndex;
            cbx.Properties.Items.Clear();
            for (int i = 0; i < this.l2c.SourceColumns.Count; i++)
            {
                string stName = this.Object2String(this.l2c.SourceColumns[i].stName);
                if (stName == "")
                {
                    stName = string.Format(str, this.l2c.SourceColumns[i].stColumn);
                }
                cbx.Properties.Items.Add(stName);
            }
            if (selectedIndex >= 0)
            {
                cbx.SelectedIndex = selectedIndex;
            }
            else if (this.AdxAddin.OptionsTemp.stColumn == null)
            {
                cbx.SelectedIndex = 0;
            }
            else
            {
                cbx.SelectedIndex = this.l2c.inColumnIndex - 1;
            }
        }

        /// <summary>
        /// Copies each node's checkbox value into the SourceColumns entry whose index equals the
        /// node's Id.
        /// </summary>
        private void SetUse4SourceColumns()
        {
            foreach (DevExpress.XtraTreeList.Nodes.TreeListNode node in this.tblDisplayColumns.Nodes)
            {
                this.l2c.SourceColumns[node.Id].boUse = (bool) node.GetValue(this.CheckboxColumn);
            }
        }

        /// <summary>
        /// Transfers all wizard choices into l2c before extraction. inColumnIndex is updated only
        /// when grouping, or when splitting rows to multiple sheets without grouping; in the other
        /// case it keeps its earlier value.
        /// </summary>
        private void GetControlsData()
        {
            this.SetUse4SourceColumns();
            this.l2c.inHeaderRows = ((bool) this.checkHeaders.EditValue) ? 1 : 0;
            this.l2c.boGroup = (bool) this.chLevel1_Group.EditValue;
            if (this.l2c.boGroup)
            {
                this.l2c.inColumnIndex = this.comboGroup.SelectedIndex + 1;
                this.l2c.boToMultipleSheets = this.chLevel2_GroupMulti.Checked;
            }
            else
            {
                this.l2c.boToMultipleSheets = this.chLevel2_RowMulti.Checked;
                if (this.chLevel2_RowMulti.Checked)
                {
                    this.l2c.inColumnIndex = this.comboName.SelectedIndex + 1;
                }
            }
            this.l2c.boToSameWorkbook = this.chDestBookCurrent.Checked;
            this.boResultToSameWorkbook = this.chDestBookCurrent.Checked;
            this.l2c.boShowColNames = this.checkShowHeaders.Checked;
            // Skip-empty counts only when its checkbox is visible, so a hidden but checked box has
            // no effect.
            this.l2c.boSkipEmptyCells = this.checkSkipEmpty.Visible && this.checkSkipEmpty.Checked;
            this.l2c.boAutoFitColumns = this.checkAutoFit.Checked;
        }

        /// <summary>
        /// Normalizes a user range: a single cell inside a list object becomes the whole table, a
        /// multi-cell range inside a table is kept, and a single cell outside a table is
        /// auto-expanded. When a new range replaces the input, the input is released, so callers
        /// must not use the passed range afterwards. Errors are logged and the range is returned as
        /// it stood.
        /// </summary>
        public Excel.Range GetDataRange(Excel.Range ABaseRange)
        {
            Excel.Range range = ABaseRange;
            object listObject = null;
            Excel.Range range2 = null;
            Excel.Range range3 = null;
            Excel.Range range4 = null;
            Excel.Range range5 = null;
            bool flag = false;
            try
            {
                if (adxRangeUtils.HasListObject(ABaseRange))
                {
                    if (adxRangeUtils.IsSingleCellRange(range))
                    {
                        listObject = adxRangeUtils.GetListObject(ABaseRange);
                        if (listObject != null)
                        {
                            range = adxListObjectUtils.Get_Range(listObject);
                            flag = true;
                            bool flag2 = adxListObjectUtils.HasHeaderRow(listObject);
                        }
                    }
                    else
                    {
                        range = ABaseRange;
                    }
                }
                else
                {
                    if (adxRangeUtils.IsSingleCellRange(range))
                    {
                        range = this.AutoExpandRange(ABaseRange);
                        flag = true;
                    }
                    if (range != null)
                    {
                        // range2 to range5 are temporaries for looking at the row above the block;
                        // each is released in the finally block.
                        range2 = range.Cells;
                        range3 = range2[1, 1] as Excel.Range;
                        if (range3.Row > 1)
                        {
                            range4 = range.Offset[-1, 0];
                            range5 = range4.Resize[adxRangeUtils.RowsCount(range) + 1, adxRangeUtils.ColumnsCount(range)];
                            if ((range.ListHeaderRows == 0) && (range3.Row > 1))
                            {
                                int listHeaderRows = range5.ListHeaderRows;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.AddException(" #### ColumnAssistantModule.GetBaseRange", exception.Message);
            }
            finally
            {
                // flag is true only when range was replaced by a table or expanded range, so the
                // input is released just in that case; otherwise it is the same object being
                // returned.
                if (flag && (ABaseRange != null))
                {
                    adxUtils.ReleaseComObject(ABaseRange);
                }
                ABaseRange = null;
                if (listObject != null)
                {
                    adxUtils.ReleaseComObject(listObject);
                }
                listObject = null;
                if (range2 != null)
                {
                    adxUtils.ReleaseComObject(range2);
                }
                range2 = null;
                if (range3 != null)
                {
                    adxUtils.ReleaseComObject(range3);
                }
                range3 = null;
                if (range4 != null)
                {
                    adxUtils.ReleaseComObject(range4);
                }
                range4 = null;
                if (range5 != null)
                {
                    adxUtils.ReleaseComObject(range5);
                }
                range5 = null;
            }
            return range;
        }

        /// <summary>
        /// Returns true once inRows rows without the hidden flag have been counted. Hidden rows do
        /// not decrement the counter. For example, with inRows 2 and rows visible, hidden, visible,
        /// it returns true at the third row. With inRows 0 or less the counter never reaches zero
        /// and the method returns false.
        /// </summary>
        public bool IsRangeHasVisibleRows(Excel.Range range, int inRows)
        {
            IEnumerator enumerator = range.Rows.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    Excel.Range current = (Excel.Range) enumerator.Current;
                    if (!((bool) current.EntireRow.Hidden) && ((--inRows) == 0))
                    {
                        return true;
                    }
                }
            }
            finally
            {
                // The COM enumerator is disposed when it implements IDisposable, including on
                // early return.
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Throws EAdxExcelAddinWarning for the first failed check, in this order: grouped sheets,
        /// shared workbook, protected sheet, pivot table, empty range, fewer than two rows or more
        /// than one area. Transition formula evaluation is cleared on the user's Yes; a No throws
        /// EAdxExcelAddinAbortException instead.
        /// </summary>
        public void ValidateSourceRange(Excel.Range ARange)
        {
            if ((AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.ActiveWindow != null) && (AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.ActiveWindow.SelectedSheets.Count > 1))
            {
                throw new EAdxExcelAddinWarning(string.Format("Multiple sheets are selected in workbook \"{0}\".\nFor correct work of the Extract Data please ungroup sheets and run the add-in again.", AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.ActiveWorkbook.Name));
            }
            CheckSharedWorkbook(ARange.Worksheet.Parent as Excel.Workbook);
            if (ARange.Worksheet.ProtectContents)
            {
                // Only the unprotect instructions differ by Excel version; the check itself is the
                // same.
                if (AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.appVersion >= ExcelVersion.Excel2007)
                {
                    throw new EAdxExcelAddinWarning("You can not use the Extract Data on a protected sheet!\n\nTo unprotect the sheet go to\nReview tab -> Changes group -> Unprotect Sheet button.\nYou may be prompted for a password.");
                }
                throw new EAdxExcelAddinWarning("You can not use the Extract Data on a protected sheet!\n\nTo unprotect the sheet go to Tools -> Protection -> Unprotect Sheet.\nYou may be prompted for a password.");
            }
            if (adxRangeUtils.HasPivotTable(ARange))
            {
                throw new EAdxExcelAddinWarning("The Extract Data can not process the Pivot Table.\nPlease select any other table.");
            }
            if (ARange.Worksheet.TransitionExpEval)
            {
                string stText = string.Empty;
                // The menu path shown to the user depends on the running Excel version; any
                // version not listed gets the File-menu path.
                switch (AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.appVersion)
                {
                    case ExcelVersion.Excel2000:
                    case ExcelVersion.Excel2002:
                    case ExcelVersion.Excel2003:
                        stText = "Tools->Options->Transition";
                        break;

                    case ExcelVersion.Excel2007:
                        stText = "Excel Options->Advanced->Lotus compatibility Settings";
                        break;

                    default:
                        stText = "File->Options->Advanced->Lotus compatibility Settings";
                        break;
                }
                if (MessageBox.Show(string.Format("The Extract Data can not process data on the sheet \"{0}\" where option \"Transition formula evaluation\" is selected.\n\nClick \"Yes\" if you want the add-in to clear this option automatically.\nOr, click \"No\", close the add-in's window, go to \"{1}\"\nand clear \"Transition Formula Evaluation\" check box.", ARange.Worksheet.Name, stText), "Extract Data", MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.Yes)
                {
                    ARange.Worksheet.TransitionExpEval = false;
                }
                else
                {
                    throw new EAdxExcelAddinAbortException();
                }
            }
            if (adxRangeUtils.IsEmptyValuesRange(ARange))
            {
                throw new EAdxExcelAddinWarning("The Extract Data cannot process the selected range.\nPlease, make sure the selection contains any data and try again.");
            }
            // Rows.Count here counts rows of the first area only, so the Areas check is what
            // rejects multi-block selections.
            if ((ARange.Rows.Count < 2) || (ARange.Areas.Count > 1))
            {
                throw new EAdxExcelAddinWarning("Range for search is not valid!\nIt must contain one block of contiguous cells and at least two data rows.");
            }
        }

        /// <summary>
        /// Throws a warning for shared workbooks. The message contains HTML tags for display
        /// through MessageBoxHtml.
        /// </summary>
        public static void CheckSharedWorkbook(Excel.Workbook AWorkbook)
        {
            if (adxWorkbookUtils.IsShared(AWorkbook))
            {
                throw new EAdxExcelAddinWarning(string.Format("Extract Data can't process \"{0}\" workbook.<br>Please stop sharing the workbook and try again.<br>You can <a href=\"http://www.vendor.example/support/faq.php#unshareworkbook\">visit our support page for the instructions.</a>", AWorkbook.Name));
            }
        }

        /// <summary>
        /// Returns true if any cell in the range is merged. Excel reports MergeCells as true when
        /// every cell is merged and as DBNull when the range is mixed, and both cases count here.
        /// </summary>
        private bool ContainsMergedCells(Excel.Range ARange)
        {
            if (ARange == null)
            {
                return false;
            }
            if (ARange.MergeCells != null)
            {
                if ((ARange.MergeCells == DBNull.Value) || ((bool) ARange.MergeCells))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the range from BaseRangeAddress, normalizes it with GetDataRange, records
        /// whether it has merged cells, selects it, and stores its absolute local address back into
        /// both the edit box and BaseRangeAddress. Null means the address or normalization gave no
        /// range.
        /// </summary>
        internal Excel.Range GetBaseDataRange()
        {
            Excel.Range range = null;
            Excel.Range range2 = null;
            range = adxRangeUtils.RangeByAddressLocal(this.BaseRangeAddress);
            if (range == null)
            {
                return null;
            }
            // GetDataRange may release range when it returns a different object, so range is not
            // used after this call.
            range2 = this.GetDataRange(range);
            if (range2 == null)
            {
                return null;
            }
            this.MergeCellsExists = this.ContainsMergedCells(range2);
            range2.Select();
            Excel.XlReferenceStyle referenceStyle = this.AdxAddin.ExcelApp.ReferenceStyle;
            this.edFirstRange.Text = range2.get_AddressLocal(true, true, referenceStyle, false, null);
            // Rewriting BaseRangeAddress from the normalized range makes the later comparison with
            // OptionsTemp.stRangeAddress use the expanded address, not the one typed.
            this.BaseRangeAddress = this.edFirstRange.Text;
            return range2;
        }

        /// <summary>
        /// Turns grouping-related controls on or off to match the group checkbox.
        /// </summary>
        private void chLevel1_Group_CheckedChanged(object sender, EventArgs e)
        {
            this.SetActions4Groups((bool) (sender as CheckEdit).EditValue);
        }

        /// <summary>
        /// Creates and disposes a Graphics object just to read the form's horizontal DPI.
        /// </summary>
        private int GetSizeFromDpiInt(int BaseSize)
        {
            Graphics graphics = base.CreateGraphics();
            int sizeFromDpiInt = this.GetSizeFromDpiInt(graphics, BaseSize);
            graphics.Dispose();
            return sizeFromDpiInt;
        }

        /// <summary>
        /// Scales a 96-DPI size to the current DPI. For example, 2 at 144 DPI gives 3, while 2 at
        /// 120 DPI gives 2.5, which Convert.ToInt32 rounds to even, giving 2.
        /// </summary>
        private int GetSizeFromDpiInt(Graphics g, int BaseSize)
        {
            float num = BaseSize * (((float) g.DpiX) / 96f);
            return Convert.ToInt32(num);
        }

        /// <summary>
        /// For one skin only, shifts the Select All and Clear All buttons right by 2 pixels scaled
        /// to the screen DPI.
        /// </summary>
        private void SetDpiScaling()
        {
            Graphics graphics = base.CreateGraphics();
            if (DevExpress.LookAndFeel.UserLookAndFeel.Default.SkinName == "Ablebits_MetroXL")
            {
                this.btnSelectAll.Location = new Point(this.btnSelectAll.Left + this.GetSizeFromDpiInt(graphics, 2), this.btnSelectAll.Top);
                this.btnClearAll.Location = new Point(this.btnClearAll.Left + this.GetSizeFromDpiInt(graphics, 2), this.btnClearAll.Top);
            }
            graphics.Dispose();
        }

        /// <summary>
        /// Custom header drawing for the checkbox column: the caption is pushed right if it would
        /// overlap the 12x12 box, the default header is drawn, and the select-all checkbox is
        /// painted over it. Handled stops DevExpress from drawing the header again.
        /// </summary>
        private void tblDisplayColumns_CustomDrawColumnHeader(object sender, CustomDrawColumnHeaderEventArgs e)
        {
            if (e.Column == this.CheckboxColumn)
            {
                // This rectangle must match the one computed in tblDisplayColumns_MouseUp, or
                // clicks would miss the drawn box.
                Rectangle r = new Rectangle(e.Bounds.Left + 3 + this.headerCheckEditLocationOffset.X, (e.Bounds.Top + 3) + this.headerCheckEditLocationOffset.Y, 12, 12);
                ColumnInfo objectArgs = (ColumnInfo) e.ObjectArgs;
                if (objectArgs.CaptionRect.Left < 15)
                {
                    objectArgs.CaptionRect = new Rectangle(new Point(objectArgs.CaptionRect.Left + 15, objectArgs.CaptionRect.Top), objectArgs.CaptionRect.Size);
                }
                e.Painter.DrawObject(objectArgs);
                this.DrawHeaderCheckBox(e.Graphics, this.headerCheckEdit, r, this.Get_IsAllChecked());
                e.Handled = true;
            }
        }

        /// <summary>
        /// Paints a checkbox from the given repository item at the given bounds by building a fresh
        /// view info and painter. The GraphicsCache created for the draw is disposed afterwards.
        /// </summary>
        protected void DrawHeaderCheckBox(Graphics g, RepositoryItemCheckEdit edit, Rectangle r, bool Checked)
        {
            DevExpress.XtraEditors.ViewInfo.CheckEditViewInfo info = edit.CreateViewInfo() as DevExpress.XtraEditors.ViewInfo.CheckEditViewInfo;
            DevExpress.XtraEditors.Drawing.CheckEditPainter painter = edit.CreatePainter() as DevExpress.XtraEditors.Drawing.CheckEditPainter;
            info.EditValue = Checked;
            info.Bounds = r;
            info.CalcViewInfo(g);
            DevExpress.XtraEditors.Drawing.ControlGraphicsInfoArgs e = new DevExpress.XtraEditors.Drawing.ControlGraphicsInfoArgs(info, new DevExpress.Utils.Drawing.GraphicsCache(g), r);
            painter.Draw(e);
            e.Cache.Dispose();
        }

        /// <summary>
        /// Returns true when no node has a false checkbox value, which includes the case of no
        /// nodes at all.
        /// </summary>
        private static bool IsAllChecked(DevExpress.XtraTreeList.Nodes.TreeListNodes nodes, DevExpress.XtraTreeList.Columns.TreeListColumn columnWithCheckbox)
        {
            foreach (DevExpress.XtraTreeList.Nodes.TreeListNode node in nodes)
            {
                if (!((bool) node.GetValue(columnWithCheckbox)))
                {
                    return false;
                }
            }
            return true;
        }

        private bool Get_IsAllChecked()
        {
            return IsAllChecked(this.tblDisplayColumns.Nodes, this.CheckboxColumn);
        }

        /// <summary>
        /// Hit-tests mouse-up on the checkbox column header and toggles all columns only when the
        /// point falls inside the painted 12x12 box, using the same offsets as the draw handler.
        /// </summary>
        private void tblDisplayColumns_MouseUp(object sender, MouseEventArgs e)
        {
            TreeList list = sender as TreeList;
            Point pt = new Point(e.X, e.Y);
            TreeListHitInfo info = list.CalcHitInfo(pt);
            if ((info.Column == this.CheckboxColumn) && (info.HitInfoType == HitInfoType.Column))
            {
                ColumnInfo info2 = list.ViewInfo.ColumnsInfo[info.Column];
                Rectangle rect = info2.Bounds;
                rect = new Rectangle(rect.Left + 3 + this.headerCheckEditLocationOffset.X, (info2.Bounds.Top + 3) + this.headerCheckEditLocationOffset.Y, 12, 12);
                if (rect.Contains(pt))
                {
                    this.EmbeddedCheckBoxChecked(list);
                }
            }
        }

        /// <summary>
        /// Toggles everything: if all columns are ticked they are cleared, otherwise all are
        /// ticked.
        /// </summary>
        private void EmbeddedCheckBoxChecked(TreeList tree)
        {
            this.SetAllKeyColumnsCheckedState(!this.Get_IsAllChecked());
        }

        /// <summary>
        /// Gives the checkbox column header a tooltip whose text follows the current all-checked
        /// state.
        /// </summary>
        private void toolTipController1_GetActiveObjectInfo(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e)
        {
            if (e.SelectedControl is TreeList)
            {
                TreeList selectedControl = (TreeList) e.SelectedControl;
                TreeListHitInfo info = selectedControl.CalcHitInfo(e.ControlMousePosition);
                if ((info.HitInfoType == HitInfoType.Column) && (info.Column == this.CheckboxColumn))
                {
                    object o = new TreeListCellToolTipInfo(info.Node, info.Column, null);
                    string str = this.Get_IsAllChecked() ? "Clear this checkbox to unselect all columns." : "Tick this checkbox to select all columns.";
                    e.Info = new ToolTipControlInfo(o, str);
                }
            }
        }

        /// <summary>
        /// Commits the in-cell checkbox edit to the node at once, so the stored value is current
        /// before other handlers read it.
        /// </summary>
        private void repositoryItemCheckEdit1_EditValueChanged(object sender, EventArgs e)
        {
            this.tblDisplayColumns.PostEditor();
        }

        /// <summary>
        /// Disposes the designer's components container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
