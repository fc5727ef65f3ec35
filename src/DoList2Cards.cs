/*
 * Turns each data row of an Excel selection into a vertical card of column-name and value pairs,
 * and writes the cards to worksheets in the active workbook or a new one. Assigning rangeSource
 * copies every area of the selection into one 1-based array and builds the column list.
 * inHeaderRows may then be changed to refresh the column names, and Execute reads those shared
 * arrays and lists. For each row, Execute builds arrayTarget with InitTargetArray, places it with
 * GetPos, GetPosOnRight or GetPosOnBelow, and writes it with DisplayCard. When grouping, rows are
 * sorted by the key column so cards with the same key sit side by side, and each new key starts a
 * new sheet or a new block below. Execute yields to the message loop after each card, so
 * StopExecuting can end the run.
 */
using System; 
using System.Collections.Generic; 
using Excel = Microsoft.Office.Interop.Excel; 
using AddinExpress.MSO;
using AddinExpress.AddIns.Common;
using AddinExpress.AddIns.Common.XL;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.InteropServices; 

namespace AddinExpress.AddIns.XLExtractRows 
{ 
  /// <summary> 
  /// Procedures for manipulating workbook in the "Extract Rows" module 
  /// </summary> 
  public class DoList2Cards 
  { 
    /// <summary>
    /// Taken from AddinModule.CurrentInstance in the constructor; CreateWorkbook uses its ExcelApp
    /// to change SheetsInNewWorkbook.
    /// </summary>
    private AddinModule AdxAddin; 
 
    /// <summary>
    /// The COM range being processed; a replaced range, and the last one held, are released through
    /// adxUtils.ReleaseComObject.
    /// </summary>
    private Excel.Range _rangeSource = null; 
    /// <summary>
    /// Number of leading rows of arraySource that hold column titles; data rows start at
    /// _inHeaderRows + 1.
    /// </summary>
    private int _inHeaderRows = 0; 
    /// <summary>
    /// 1-based column of arraySource holding the key: it names sheets and, when grouping, decides
    /// which rows share a group.
    /// </summary>
    private int _inColumnIndex = 1; 
    /// <summary>
    /// Optional second 1-based column whose value is appended to sheet names in ungrouped mode; 0
    /// means none.
    /// </summary>
    private int _inColumnIndex2 = 0;
    private bool _boToSameWorkbook = false; 
    private bool _boToMultipleSheets = true; 
    private bool _boGroup = true; 
    private bool _boSkipEmptyCells = false;
    /// <summary>
    /// Row and column counts of arraySource, header rows included, summed across all areas of the
    /// selection.
    /// </summary>
    private int _inSourceRows = 0; 
    private int _inSourceCols = 0; 
    /// <summary>
    /// Blank rows left between cards stacked vertically by GetPosOnBelow.
    /// </summary>
    private int _inInsertRows = 1; 
    /// <summary>
    /// Blank columns left between cards placed side by side by GetPosOnRight; 0 makes them
    /// adjacent.
    /// </summary>
    private int _inInsertCols = 0; 
    /// <summary>
    /// The margins have no setters here, so cards start at row 1, column 1 of each sheet.
    /// </summary>
    private int _inTopMarginRows = 0; 
    private int _inLeftMarginCols = 0; 
    private bool _boShowNames = true; 
    private bool _boStopExecuting = false; 
    private bool _boAutoFitColumns = true;
    private string _stNewWorkbookName;
    /// <summary>
    /// Execute calls ProgressBarStepProc whenever its row counter is a multiple of this value, so
    /// the delegate needs to be assigned before Execute runs.
    /// </summary>
    public int inSkipProgressBarChange = 10;
    public DelegateProgressBarStep ProgressBarStepProc;
 
    /// <summary>
    /// Values of the whole selection, 1-based in both dimensions like the arrays Excel returns from
    /// Value2.
    /// </summary>
    private object[,] arraySource; 
    /// <summary>
    /// Zero-based card for one source row, built by InitTargetArray and written by DisplayCard;
    /// column 0 holds names when they are shown, and the last column holds values.
    /// </summary>
    private object[,] arrayTarget; 
    /// <summary>
    /// TExcelRangePos of each area in the selection's first row band; InitColumnsList turns their
    /// columns into SourceColumns.
    /// </summary>
    private ArrayList arraylistRangePos = new ArrayList();
    internal List<SourceColumn> SourceColumns = new List<SourceColumn>( );
    /// <summary>
    /// Snapshot of the SourceColumns with boUse set, taken at the start of Execute and read by
    /// InitTargetArray.
    /// </summary>
    private List<SourceColumn> UsedSourceColumns; 
    /// <summary>
    /// One entry per data row, rebuilt and sorted by key when grouping.
    /// </summary>
    private List<SourceRow> SourceRows = new List<SourceRow>();
 
    public DoList2Cards( ) 
    { 
      AdxAddin = AddinModule.CurrentInstance; 
    }
    /// <summary>
    /// Releases the source range if it is still held.
    /// </summary>
    ~DoList2Cards( ) 
    { 
      if( _rangeSource != null )
      {
          adxUtils.ReleaseComObject( _rangeSource ); 
          _rangeSource = null; 
      }
      AdxAddin = null; 
    }
 
    #region Properties
 
    /// <summary>
    /// Setting it releases the previous range, loads all values into arraySource and rebuilds
    /// SourceColumns, so it must come before Execute.
    /// </summary>
    public Excel.Range rangeSource 
    { 
      get 
      { 
        return _rangeSource; 
      }
      
      set 
      { 
        if( _rangeSource != null ) 
        { 
            adxUtils.ReleaseComObject( _rangeSource );
            _rangeSource = null; 
        }
        _rangeSource = value; 
        // A single area with more than one cell returns an object[,] from Value2 directly; a
        // single cell or a multi-area selection goes through the manual assembly below.
        if( _rangeSource.Areas.Count == 1 && adxRangeUtils.CellsCount(_rangeSource) > 1 ) 
        { 
          arraySource = (object[,])_rangeSource.Value2; 
          _inSourceRows = arraySource.GetUpperBound(0); 
          _inSourceCols = arraySource.GetUpperBound(1); 
          arraylistRangePos.Clear( ); 
          arraylistRangePos.Add( adxRangeUtils.GetRangePos(_rangeSource) ); 
        } 
        else 
        { 
          // Excel reports Row, Column and the Rows/Columns counts of a multi-area range for its
          // first area, so the loop below adds only areas that start further down or further
          // right.
          int inRow = _rangeSource.Row;
          int inCol = _rangeSource.Column;
          _inSourceRows = _rangeSource.Rows.Count;
          _inSourceCols = _rangeSource.Columns.Count;
          Excel.Range rangeArea; 
          // Areas are treated as a grid: an area on a later row adds a row band, and one further
          // right adds columns. For A1:B5, A8:B9 and D1:D5 this gives 5 + 2 = 7 rows and 2 + 1 = 3
          // columns; the first area matches both starting values and adds nothing.
          foreach( Excel.Range _range in _rangeSource.Areas ) 
          { 
            if( inRow < _range.Row ) 
            { 
              _inSourceRows = _inSourceRows + _range.Rows.Count; 
              inRow = _range.Row; 
            } 
            else if( inCol < _range.Column ) 
            { 
              _inSourceCols = _inSourceCols + _range.Columns.Count; 
              inCol = _range.Column; 
            } 
          } 
          arraylistRangePos.Clear( ); 
          inRow = _rangeSource.Row; 
          // Only areas on the same row as the first area describe the columns; the loop stops at
          // the first area of another band.
          foreach( Excel.Range _range in _rangeSource.Areas ) 
          { 
            if( inRow != _range.Row ) 
            { 
              break; 
            } 
            arraylistRangePos.Add( adxRangeUtils.GetRangePos(_range) ); 
          } 
          // The extra row and column keep the array 1-based, matching Value2 arrays.
          arraySource = new object[_inSourceRows+1,_inSourceCols+1]; 
 
          // inRowNew is where the current area goes, inRowNew2 is the top row of the current band,
          // and inColNew is the next free column. For areas A1:B5, D1:D5, A8:B9, the first area
          // lands at (1,1) and the second at (1,3). A8:B9 starts a new band and lands at (6,1),
          // because inRowNew still points below the previous area.
          int inRowNew = 1; 
          int inColNew = 1; 
          int inRowNew2 = 1; 
          inRow = _rangeSource.Row; 
          foreach( Excel.Range _range in _rangeSource.Areas ) 
          { 
            if( inRow == _range.Row ) 
            { 
              inRowNew = inRowNew2; 
            } 
            else 
            { 
              inColNew = 1; 
              inRow = _range.Row; 
            } 
            // A one-cell area's Value2 is a scalar, not an array, so it is stored directly.
            if( adxRangeUtils.CellsCount(_range) == 1 ) 
            { 
              arraySource[inRowNew,inColNew] = _range.Value2; 
            } 
            else 
            { 
              rangeArea = _range; 
              object[,] arrayRangeArea = (object[,])rangeArea.Value2; 
              CopyArray( arrayRangeArea, arraySource, inRowNew, inColNew ); 
            } 
            inRowNew2 = inRowNew; 
            inColNew = inColNew + _range.Columns.Count; 
            inRowNew = inRowNew + _range.Rows.Count; 
          } 
        } 
        // Rebuilt on every assignment, so boUse choices made on the old list are reset to true.
        InitColumnsList(); 
      } 
    } 
 
    /// <summary>
    /// Copies a 1-based array into arrayTo with its [1,1] landing at the given row and column; the
    /// caller sized arrayTo to hold it.
    /// </summary>
    private void CopyArray( object[,] arrayFrom, object[,] arrayTo, 
      int inCopyToRow, int inCopyToCol ) 
    { 
      int inMainRow = inCopyToRow; 
      int inMainCol; 
      for( int inArrayFromRow=1; inArrayFromRow<=arrayFrom.GetUpperBound(0); 
        inArrayFromRow++ ) 
      { 
        inMainCol = inCopyToCol; 
        for( int inArrayFromCol=1; inArrayFromCol<=arrayFrom.GetUpperBound(1); 
          inArrayFromCol++ ) 
        { 
          arrayTo[inMainRow,inMainCol] = arrayFrom[inArrayFromRow,inArrayFromCol]; 
          inMainCol++; 
        } 
        inMainRow++; 
      } 
    } 
 
    /// <summary>
    /// Changing the header count after the range is loaded refreshes names and first-row values
    /// without touching boUse.
    /// </summary>
    public int inHeaderRows 
    { 
      get 
      { 
        return _inHeaderRows; 
      }
      set 
      { 
        _inHeaderRows = value; 
        if( SourceColumns.Count != 0 ) 
        { 
          ChangeColumnsList( ); 
        } 
      } 
    }

    public int inSourceRows 
    { 
      get 
      { 
        return _inSourceRows; 
      } 
    }

    public int inSourceCols 
    { 
      get 
      { 
        return _inSourceCols; 
      } 
    }

    public bool boToMultipleSheets 
    { 
      get 
      { 
        return _boToMultipleSheets; 
      }
      set 
      { 
        _boToMultipleSheets = value; 
      } 
    } 

    public bool boGroup 
    { 
      get 
      { 
        return _boGroup; 
      }
      set 
      { 
        _boGroup = value; 
      } 
    }

    public int inColumnIndex 
    { 
      get 
      { 
        return _inColumnIndex; 
      } 
      set 
      { 
        _inColumnIndex = value; 
      } 
    } 

    public int inColumnIndex2 
    { 
      get 
      { 
        return _inColumnIndex2; 
      } 
      set 
      { 
        _inColumnIndex2 = value; 
      } 
    }

    public bool boToSameWorkbook 
    { 
      get 
      { 
        return _boToSameWorkbook; 
      }
      set 
      { 
        _boToSameWorkbook = value; 
      } 
    } 
 
    public int inInsertRows 
    { 
      get 
      { 
        return _inInsertRows; 
      } 
      set 
      { 
        _inInsertRows = value; 
      } 
    } 

    public bool boShowColNames 
    { 
      get 
      { 
        return _boShowNames; 
      } 
      set 
      { 
        _boShowNames = value; 
      } 
    } 
 
    public bool boSkipEmptyCells 
    { 
      get 
      { 
        return _boSkipEmptyCells; 
      } 
      set 
      { 
        _boSkipEmptyCells = value; 
      } 
    } 

    public string stNewWorkbookName 
    { 
      get 
      {
        return _stNewWorkbookName;
      }
      set 
      {
        _stNewWorkbookName = value;
      } 
    } 

    public bool boAutoFitColumns 
    { 
      get 
      {
        return _boAutoFitColumns;
      }
      set 
      {
        _boAutoFitColumns = value;
      } 
    } 

    #endregion Properties 
 
    #region GetName methods 
 
    /// <summary>
    /// Joins the non-empty header cells of one arraySource column with spaces; for example, header
    /// rows "Net" and "Price" give "Net Price". With no header rows it returns an empty string.
    /// </summary>
    private string GetColumnName( long inIndex ) 
    { 
      string stName = ""; 
      for( int i=1; i<=_inHeaderRows; i++ ) 
      { 
        if( arraySource[i,inIndex] != null ) 
        { 
          if( stName != "" ) 
          { 
            stName = stName + " "; 
          } 
          stName = stName + arraySource[i,inIndex].ToString(); 
        } 
      } 
      return stName; 
    } 
 
    #endregion GetName methods 
 
    #region Supporting methods 
    /// <summary>
    /// Only sets a flag; Execute checks it after each card, once DoEvents has let the UI event that
    /// calls this be processed.
    /// </summary>
    public void StopExecuting( ) 
    { 
      _boStopExecuting = true; 
    } 
 
    /// <summary>
    /// Creates one SourceColumn per sheet column of the first row band. inIndex counts
    /// consecutively across areas while stColumn keeps the real sheet letter, so areas A1:B5 and
    /// D1:D5 give indexes 1, 2, 3 with letters A, B, D.
    /// </summary>
    public void InitColumnsList( ) 
    { 
      SourceColumns.Clear( ); 
      SourceColumn _znak; 
      int inCounter = 1; 
      foreach( object oRangePos in arraylistRangePos ) 
      { 
        adxRangeUtils.TExcelRangePos posSource = (adxRangeUtils.TExcelRangePos)oRangePos; 
        for( int i=posSource.TopLeft.Column; i<=posSource.BottomRight.Column; i++ ) 
        { 
          _znak = new SourceColumn(); 
          _znak.inIndex = inCounter; 
          _znak.stColumn = adxRangeUtils.ColumnNumberToName( i ); 
          _znak.stName = GetColumnName( inCounter ); 
          // Sample value from the first data row, or empty when every row is a header row.
          _znak.stFirstRowValue = _inHeaderRows < _inSourceRows ? Object2String( arraySource[ _inHeaderRows+1 , inCounter ] ) : ""; 
          _znak.boUse = true; 
          SourceColumns.Add( _znak ); 
          inCounter++; 
        } 
      } 
    } 
 
    public void ChangeColumnsList( ) 
    { 
      foreach( SourceColumn _col in SourceColumns ) 
      { 
        _col.stName = GetColumnName( _col.inIndex ); 
        _col.stFirstRowValue = _inHeaderRows < _inSourceRows ? Object2String( arraySource[ _inHeaderRows+1, _col.inIndex ] ) : ""; 
      } 
    } 

    /// <summary>
    /// Pairs each data row's arraySource index with its key-column text so the rows can be sorted
    /// by key.
    /// </summary>
    public void InitRowsList( ) 
    { 
      SourceRows.Clear( ); 
      int inIndex = 1 + _inHeaderRows; 
      for( int iSourceRow = _inHeaderRows + 1; iSourceRow <= _inSourceRows; iSourceRow++ ) 
      { 
        SourceRow item = new SourceRow( ); 
        item.inIndex = inIndex; 
        item.stValue = Object2String( arraySource[ inIndex, _inColumnIndex ] ); 
        SourceRows.Add( item ); 
        inIndex++; 
      } 
    } 
    #endregion Supporting methods 

    #region Execute
    /// <summary>
    /// boCompleted is true only when the loop ran to the end with no stop request and no exception.
    /// </summary>
    public void Execute( out bool boCompleted ) 
    { 
        boCompleted = false;
        // Fixed for the whole run, so every card is built from the same columns.
        UsedSourceColumns = SourceColumns.FindAll( IsColumnUsed ); 
 
        Excel.Workbook bookActive = AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.ActiveWorkbook; 
        Excel.Workbook bookNew = null; 
        Excel.Worksheet sheetActive = (Excel.Worksheet)AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.ActiveSheet; 
        Excel.Worksheet sheetNew = null; 
 
        _boStopExecuting = false; 

        // Placeholder; the first card replaces it with a position at the top-left margin.
        adxRangeUtils.TExcelRangePos posNew = GetPos( 0, 0, 0, 0 ); 
 
        if( _boToSameWorkbook ) 
        { 
          bookNew = bookActive; 
        } 
        else 
        { 
          // An empty name makes CreateWorkbook start a book with one sheet, which CreateSheet then
          // reuses for the first card.
          bookNew = CreateWorkbook( "" ); 
        } 
 
        try 
        { 
          if( _boGroup ) 
          { 
            // Sorting by key text, then by source row, brings each group together while keeping
            // the rows of a group in source order.
            InitRowsList(); 
            SourceRows.Sort( CompareSourceRows ); 
            string stName = ""; 
            bool boFirst = true; 
            int iSourceRow = _inHeaderRows + 1; 
            foreach( SourceRow item in SourceRows ) 
            { 
              adxRangeUtils.TExcelCellPos sizeTargetArray; 
              // The first card gets a fresh sheet, named by its key with multiple sheets or after
              // the group column otherwise.
              if( boFirst ) 
              { 
                  sizeTargetArray = InitTargetArray( item.inIndex, true, false ); 
                  if( _boToMultipleSheets ) 
                  { 
                    sheetNew = CreateSheet( bookNew, sheetActive, item.stValue, false, true ); 
                    posNew = GetPos( _inTopMarginRows + 1, _inLeftMarginCols + 1, sizeTargetArray.Row, sizeTargetArray.Column ); 
                  } 
                  else 
                  { 
                    sheetNew = CreateSheet( bookNew, sheetActive, GetSheetName4GroupsInOneSheet( _inColumnIndex ), false, true ); 
                    posNew = GetPos( _inTopMarginRows + 1, _inLeftMarginCols + 1, sizeTargetArray.Row, sizeTargetArray.Column ); 
                  } 
                  stName = item.stValue; 
                  boFirst = false; 
              } 
              else if( stName == item.stValue ) 
              { 
                // Same key as the previous card: it goes to the right without names, since the
                // group's first card already shows them. Empty cells are never skipped here, so
                // its height equals its neighbour's, which GetPosOnRight copies.
                sizeTargetArray = InitTargetArray( item.inIndex, false, false ); 
                posNew = GetPosOnRight( posNew, sizeTargetArray ); 
              } 
              else 
              { 
                // A new key restarts with names shown; the finished sheet is autofitted while
                // still active, before the next sheet is added after it.
                sizeTargetArray = InitTargetArray( item.inIndex, true, false ); 
                if( _boToMultipleSheets ) 
                { 
                  SetColsAutoFit4ActiveSheet( );
                  sheetNew = CreateSheet( bookNew, sheetNew, item.stValue, true, false ); 
                  posNew = GetPos( _inTopMarginRows + 1, _inLeftMarginCols + 1, sizeTargetArray.Row, sizeTargetArray.Column ); 
                } 
                else 
                { 
                  posNew = GetPosOnBelow( posNew, sizeTargetArray ); 
                } 
                stName = item.stValue; 
              } 
              DisplayCard( item.inIndex, sheetNew, posNew ); 
              // iSourceRow only counts cards here, since sorted rows no longer follow source
              // order.
              if( iSourceRow % inSkipProgressBarChange == 0 )
              {
                  ProgressBarStepProc();
              }
              iSourceRow++;
              // Lets Excel and the add-in UI process messages, including a call to StopExecuting.
              System.Windows.Forms.Application.DoEvents(); 
              if( _boStopExecuting ) 
              { 
                break; 
              } 
            } 
          }
          else 
          { 
            // Ungrouped mode: every data row is a card in source order, and empty cells may be
            // skipped because no card is placed beside another.
            adxRangeUtils.TExcelCellPos sizeTargetArray; 
            bool boFirst = true; 
            for( int iSourceRow = _inHeaderRows + 1; iSourceRow <= _inSourceRows; iSourceRow++ ) 
            { 
              sizeTargetArray = InitTargetArray( iSourceRow, true, true ); 
              if( boFirst ) 
              { 
                  if( _boToMultipleSheets ) 
                  { 
                    // The sheet name is the key value, optionally followed by a space and the
                    // second column's value; CreateSheet cleans it and falls back to "Empty".
                    string stName = Object2String( arraySource[ iSourceRow, _inColumnIndex ] ); 
                    if( _inColumnIndex2 != 0 )
                    {
                        stName = stName + " " + Object2String( arraySource[ iSourceRow, _inColumnIndex2 ] );
                    }
                    sheetNew = CreateSheet( bookNew, sheetActive, stName, false, true ); 
                    posNew = GetPos( _inTopMarginRows + 1, _inLeftMarginCols + 1, sizeTargetArray.Row, sizeTargetArray.Column ); 
                  } 
                  else 
                  { 
                    sheetNew = CreateSheet( bookNew, sheetActive, "Extracted Rows", false, true ); 
                    posNew = GetPos( _inTopMarginRows + 1, _inLeftMarginCols + 1, sizeTargetArray.Row, sizeTargetArray.Column ); 
                  } 
                  boFirst = false; 
              } 
              else if( _boToMultipleSheets ) 
              {
                  string stName = Object2String( arraySource[ iSourceRow, _inColumnIndex ] );
                  if( _inColumnIndex2 != 0 )
                  {
                      stName = stName + " " + Object2String( arraySource[ iSourceRow, _inColumnIndex2 ] );
                  }
                  SetColsAutoFit4ActiveSheet( );
                  sheetNew = CreateSheet( bookNew, sheetNew, stName, true, false ); 
                  posNew = GetPos( _inTopMarginRows + 1, _inLeftMarginCols + 1, sizeTargetArray.Row, sizeTargetArray.Column ); 
              } 
              else 
              { 
                  // Single-sheet mode stacks cards downward, leaving _inInsertRows blank rows
                  // between them.
                  posNew = GetPosOnBelow( posNew, sizeTargetArray ); 
              } 
              DisplayCard( iSourceRow, sheetNew, posNew ); 
              if( iSourceRow % inSkipProgressBarChange == 0 )
              {
                  ProgressBarStepProc();
              }
              System.Windows.Forms.Application.DoEvents(); 
              if( _boStopExecuting ) 
              { 
                break; 
              } 
            } 
          } 
            // Autofits the last sheet, which no later CreateSheet step has handled.
            SetColsAutoFit4ActiveSheet();
            boCompleted = !_boStopExecuting;
        } 
        catch( System.Runtime.InteropServices.COMException e ) 
        { 
            // Errors are reported in a message box, leaving boCompleted false.
            System.Windows.Forms.MessageBox.Show("COMException \n" + 
                e.Message + "\n" + e.Source + "\n" + e.ErrorCode.ToString()); 
        } 
        catch( System.Exception e ) 
        { 
            System.Windows.Forms.MessageBox.Show("COMException" + " " + e.Message); 
        } 
        finally 
        { 
            // Releases only the local COM references; the sheets and books stay open in Excel.
            adxUtils.ReleaseComObject( sheetNew ); 
            adxUtils.ReleaseComObject( sheetActive ); 
            adxUtils.ReleaseComObject( bookNew ); 
            adxUtils.ReleaseComObject( bookActive ); 
        } 
    }
    #endregion Execute

    #region Support methods
    /// <summary>
    /// Builds the sheet name used when all groups share one sheet. It takes the group column's
    /// header text or, if that is blank, "Column X" with the sheet letter. It then adds a suffix
    /// that keeps the result at most 27 characters: 10 + 17 for " - Extracted Rows" or 17 + 10 for
    /// " - ExtRows".
    /// </summary>
    private string GetSheetName4GroupsInOneSheet( int inGroupColumnIndex )
    {
        // nazwa arkusza grupuj¹cego wiersze wpisana jest w kolumnie grupuj¹cej ³adujemy j¹ z listy kolumn.
        string stName;
        string stNameFormat;
        if( inHeaderRows == 0 )
        {
            stNameFormat = "Column {0}";
        }
        else
        {
            stNameFormat = "(Column {0})";
        }
        // The SourceColumns index is the 1-based column minus one, since InitColumnsList numbers
        // columns consecutively from 1.
        stName = Object2String( SourceColumns[ inGroupColumnIndex - 1 ].stName );
        if( stName == "" )
        {
            stName = String.Format( stNameFormat, SourceColumns[ inGroupColumnIndex - 1 ].stColumn );
        }
        stName = PrepareName4Sheet( stName );
        if( stName.Length < 11 )
        {
            stName = stName + " - Extracted Rows";
        }
        else if( stName.Length < 18 )
        {
            stName = stName + " - ExtRows";
        }
        return stName;
    }

    private string Object2String( object obj )
    { 
      if( obj == null ) 
      { 
        return ""; 
      } 
      return obj.ToString(); 
    } 
 
    /// <summary>
    /// Writes the last array built by InitTargetArray into the block at pos, which must have the
    /// array's size. A failure shows a message and sets the stop flag, so Execute ends after this
    /// card.
    /// </summary>
    private void DisplayCard( int inSourceRowCounter, Excel.Worksheet sheet, adxRangeUtils.TExcelRangePos pos ) 
    { 
        Excel.Range rangeToCopy = null; 
        try 
        { 
            rangeToCopy = adxRangeUtils.RangeByPos( sheet, pos ); 
            rangeToCopy.Value2 = arrayTarget; 
        } 
        catch( System.Exception e ) 
        { 
            System.Windows.Forms.MessageBox.Show("Exception_2: " + e.Message); 
            StopExecuting( ); 
        } 
        finally 
        { 
            adxUtils.ReleaseComObject( rangeToCopy ); 
        } 
    } 

    /// <summary>
    /// Autofits whatever sheet is active; Execute calls it before adding the next sheet, relying on
    /// a newly added worksheet becoming the active one.
    /// </summary>
    private void SetColsAutoFit4ActiveSheet( ) 
    { 
      if( _boAutoFitColumns ) 
      { 
        Excel.Worksheet sheet = null; 
        try 
        { 
          sheet = (Excel.Worksheet)AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.ActiveSheet; 
          sheet.Cells.Columns.AutoFit( ); 
        } 
        catch( System.Exception e ) 
        { 
          System.Windows.Forms.MessageBox.Show("Exception_3: " + e.Message); 
        } 
        finally 
        { 
          adxUtils.ReleaseComObject( sheet ); 
        } 
      } 
    } 

    /// <summary>
    /// Replaces the characters Excel forbids in sheet names with spaces and trims. Names over 27
    /// characters are cut to 27 plus "..", i.e. 29, so a two-digit suffix from CreateSheet still
    /// fits Excel's 31-character limit.
    /// </summary>
    private string PrepareName4Sheet( string stName ) 
    {
        string stPreparedName = stName.Trim();
        stPreparedName = stPreparedName.Replace( @":", @" " );
        stPreparedName = stPreparedName.Replace( @"\", @" " );
        stPreparedName = stPreparedName.Replace( @"/", @" " );
        stPreparedName = stPreparedName.Replace( @"?", @" " );
        stPreparedName = stPreparedName.Replace( @"*", @" " );
        stPreparedName = stPreparedName.Replace( @"[", @" " );
        stPreparedName = stPreparedName.Replace( @"]", @" " );
        stPreparedName = stPreparedName.Trim();
        if( stPreparedName.Length > 27 )
        {
            stPreparedName = stPreparedName.Substring( 0, 27 ) + @"..";
        }
        return stPreparedName;
    }

    /// <summary>
    /// Returns a named sheet: the first sheet of a new workbook when boNotCreateSheetIfNewBook is
    /// set and output goes to a new book, otherwise a sheet added after sheetAfter.
    /// boReleaceSheetAfter releases sheetAfter, which Execute uses when it replaces its previous
    /// sheetNew.
    /// </summary>
    private Excel.Worksheet CreateSheet( Excel.Workbook book, Excel.Worksheet sheetAfter, string stName, 
        bool boReleaceSheetAfter, bool boNotCreateSheetIfNewBook ) 
    { 
        Excel.Worksheet sheetNew = null; 
        int inIndex = 2; 
        stName = PrepareName4Sheet( stName ); 
        if( stName == "" ) 
        { 
          stName = "Empty"; 
        } 
        bool boSet; 
        string stNewName = stName; 

        if( boNotCreateSheetIfNewBook && !_boToSameWorkbook )
        {
            sheetNew = (Excel.Worksheet)book.Worksheets.get_Item( 1 );
        }
        else 
        {
            sheetNew = (Excel.Worksheet)book.Worksheets.Add( System.Type.Missing, sheetAfter, System.Type.Missing, System.Type.Missing ); 
        }
 
        // A rejected name, such as a duplicate, raises COMException and is retried as the base
        // name plus 2, 3 and so on. After the attempt ending in 99 fails, the counter passes 100
        // and the sheet keeps the name Excel gave it.
        do
        { 
            try
            { 
                boSet = true; 
                sheetNew.Name = stNewName; 
            }
            catch( COMException ) 
            { 
                boSet = false; 
                stNewName = stName + inIndex.ToString();
                inIndex++; 
                if( inIndex > 100 ) 
                { 
                    boSet = true; 
                } 
            }
            catch( System.Exception exc ) 
            { 
                System.Windows.Forms.MessageBox.Show( exc.Message.ToString() ); 
                boSet = true; 
            }
        } while( !boSet ); 
 
        if( boReleaceSheetAfter ) 
        { 
          adxUtils.ReleaseComObject( sheetAfter ); 
        } 
 
        return sheetNew; 
    } 
 
    /// <summary>
    /// With an empty name, SheetsInNewWorkbook is set to 1 only around the Workbooks.Add call and
    /// then restored, so the user's setting is kept.
    /// </summary>
    private Excel.Workbook CreateWorkbook( string stName ) 
    {
        Excel.Workbook bookNew = null;

        if( stName.Trim() == "" )
        {
            int inSheetsInNewWorkbook = AdxAddin.ExcelApp.SheetsInNewWorkbook;
            AdxAddin.ExcelApp.SheetsInNewWorkbook = 1;
            bookNew = AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.Workbooks.Add( System.Type.Missing );
            AdxAddin.ExcelApp.SheetsInNewWorkbook = inSheetsInNewWorkbook;
        }
        else 
        {
            int inIndex = 2;
            bool boSet;
            do
            {
                try
                {
                    boSet = true;
                    bookNew = AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.Workbooks.Add( stName );
                    adxWorksheetUtils.Activate( bookNew );
                }
                catch( COMException )
                {
                    boSet = false;
                    string stNewName = stName + inIndex.ToString( );
                    inIndex++;
                    if( inIndex > 100 )
                    {
                        boSet = true;
                    }
                }
                catch( System.Exception exc )
                {
                    System.Windows.Forms.MessageBox.Show( exc.Message.ToString( ) );
                    boSet = true;
                }
            } while( !boSet );
        }

        return bookNew; 
    } 
 
    /// <summary>
    /// Converts a top-left cell and a size into a range position; for example, row 1, column 1 with
    /// 3 rows and 2 columns gives rows 1-3 and columns 1-2.
    /// </summary>
    private adxRangeUtils.TExcelRangePos GetPos( int inRow, int inCol, int inRows, int inCols ) 
    { 
      adxRangeUtils.TExcelRangePos pos = new adxRangeUtils.TExcelRangePos(); 
      pos.TopLeft.Row = inRow; 
      pos.TopLeft.Column = inCol; 
      pos.BottomRight.Row = (inRow + inRows) - 1; 
      pos.BottomRight.Column = (inCol + inCols) - 1; 
      return pos; 
    } 

    /// <summary>
    /// Places a card to the right of posOld on the same rows, after _inInsertCols blank columns;
    /// posOld in columns 1-2 and a 1-column card give column 3. Its height is copied from posOld,
    /// not from sizeNew.
    /// </summary>
    private adxRangeUtils.TExcelRangePos GetPosOnRight( adxRangeUtils.TExcelRangePos posOld, adxRangeUtils.TExcelCellPos sizeNew ) 
    { 
      adxRangeUtils.TExcelRangePos posNew = new adxRangeUtils.TExcelRangePos(); 
      posNew.TopLeft.Row = posOld.TopLeft.Row; 
      posNew.TopLeft.Column = posOld.BottomRight.Column + _inInsertCols + 1; 
      posNew.BottomRight.Row = posOld.BottomRight.Row; 
      posNew.BottomRight.Column = (posNew.TopLeft.Column + sizeNew.Column) - 1; 
      return posNew; 
    } 
 
    /// <summary>
    /// Places a card below posOld, starting back at the left margin; posOld ending at row 5 with
    /// _inInsertRows 1 starts the new card at row 7.
    /// </summary>
    private adxRangeUtils.TExcelRangePos GetPosOnBelow( adxRangeUtils.TExcelRangePos posOld, adxRangeUtils.TExcelCellPos sizeNew ) 
    { 
      adxRangeUtils.TExcelRangePos posNew = new adxRangeUtils.TExcelRangePos(); 
      posNew.TopLeft.Row = posOld.BottomRight.Row + _inInsertRows + 1; 
      posNew.TopLeft.Column = _inLeftMarginCols + 1; 
      posNew.BottomRight.Row = (posNew.TopLeft.Row + sizeNew.Row) - 1; 
      posNew.BottomRight.Column = (posNew.TopLeft.Column + sizeNew.Column) - 1; 
      return posNew; 
    } 
 
    /// <summary>
    /// Fills arrayTarget for one source row and returns its size as rows by columns; each flag
    /// takes effect only if the matching user setting is on. Rows are the used columns, or only
    /// those with a non-null value when skipping, and there are 2 columns with names, else 1. For
    /// example, 3 used columns with one empty, and names and skipping on, give a 2 by 2 array.
    /// </summary>
    private adxRangeUtils.TExcelCellPos InitTargetArray( int inSourceRowCounter, bool boCanShowColNames, bool boCanSkipEmptyCells ) 
    { 
      int inMainRow = 0; 
      int inSecCol; 
      int inNotBlankCounter = 0; 
      string stNameFormat = ""; 
      if( !_boShowNames ) 
      { 
        boCanShowColNames = false; 
      } 
      if( !_boSkipEmptyCells ) 
      { 
        boCanSkipEmptyCells = false; 
      } 
      if( boCanShowColNames ) 
      {
          inSecCol = 1; 
          // Parentheses mark a generated name when real header rows exist, e.g. "(Column C)" for a
          // column whose titles are blank.
          if( _inHeaderRows == 0 )
          {
              stNameFormat = "Column {0}";
          }
          else
          {
              stNameFormat = "(Column {0})";
          }
      }
      else 
      {
        inSecCol = 0;
      }
      adxRangeUtils.TExcelCellPos sizeTargetArray;
      if( boCanSkipEmptyCells ) 
      { 
        // Non-blank cells are counted first so the array can be sized before it is filled.
        foreach( SourceColumn col in UsedSourceColumns ) 
        { 
          if( arraySource[ inSourceRowCounter, col.inIndex ] != null ) 
          { 
            inNotBlankCounter++; 
          } 
        } 
        sizeTargetArray.Row = inNotBlankCounter; 
      } 
      else 
      {
        sizeTargetArray.Row = UsedSourceColumns.Count;
      }
      sizeTargetArray.Column = inSecCol + 1; 
      arrayTarget = new object[sizeTargetArray.Row,sizeTargetArray.Column]; 

      foreach( SourceColumn col in UsedSourceColumns ) 
      { 
        if( !boCanSkipEmptyCells || arraySource[ inSourceRowCounter, col.inIndex ] != null ) 
        { 
		  if( boCanShowColNames ) 
          { 
		    string stName = Object2String( col.stName ); 
            if( stName == "" ) 
            { 
              stName = String.Format( stNameFormat, col.stColumn );
            }
            arrayTarget[ inMainRow, 0 ] = stName; 
          }
          arrayTarget[ inMainRow, inSecCol ] = arraySource[ inSourceRowCounter, col.inIndex ]; 
          inMainRow++; 
        } 
      }

      return sizeTargetArray; 
    } 
    #endregion Support methods 
 
    #region Delegates 
    /// <summary>
    /// Predicate for List.FindAll in Execute.
    /// </summary>
    private static bool IsColumnUsed( SourceColumn col ) 
    { 
      return col.boUse; 
    } 
 
    /// <summary>
    /// Orders by key text with string.Compare, which is culture-sensitive, and breaks ties by
    /// source row index so each group keeps source order.
    /// </summary>
    private static int CompareSourceRows( SourceRow row1, SourceRow row2 ) 
    { 
      int iResult = string.Compare( row1.stValue, row2.stValue ); 
      if( iResult == 0 ) 
      { 
        return row1.inIndex.CompareTo( row2.inIndex ); 
      } 
      return iResult; 
    } 
    #endregion Delegates 
  } // DoList2Cards 

  #region Clases 
  /// <summary>
  /// One column of the selection: stColumn is its sheet letter, stName its header text, inIndex its
  /// 1-based column in arraySource, and boUse whether cards include it.
  /// </summary>
  internal class SourceColumn 
  { 
    public string stColumn { get; set; } 
    public string stName { get; set; } 
    public string stFirstRowValue { get; set; } 
    public int inIndex { get; set; } 
    public bool boUse { get; set; } 
  } 

  /// <summary>
  /// One data row: inIndex is its row in arraySource and stValue its key-column text.
  /// </summary>
  internal class SourceRow 
  { 
    public int inIndex { get; set; } 
    public string stValue { get; set; } 
  } 
  #endregion Clases 
} 
