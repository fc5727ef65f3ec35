/*
 * Keeps two kinds of settings for row extraction: lasting options stored as DWORD values under a
 * per-user registry key, and session state tied to one source range address. AppOptions starts
 * from hard-coded defaults, then overlays whatever Load finds in the registry, and Save writes all
 * six flags back. AppOptionsTemp remembers the header row count, key column name and switched-off
 * columns for a range, and clears them when a different address arrives. Column choices are kept
 * by column name and mapped back to positions in a SourceColumn list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace AddinExpress.AddIns.XLExtractRows {
    #region Option settings
    internal class AppOptions
    {
        /// <summary>
        /// Resolved under HKEY_CURRENT_USER, so each Windows user has separate options.
        /// </summary>
        const string OptionsKey = @"Software\Add-in Express\Extract Data for Excel\Options";
        private static readonly RegistryKey RootKey = Registry.CurrentUser;

        internal bool boGroup { get; set; }
        internal bool boShowNames { get; set; }
        internal bool boSkipEmptyCells { get; set; }
        internal bool boAutoFitColumns { get; set; }
        internal bool boToSameWorkbook { get; set; }
        internal bool boToMultipleSheets { get; set; }

        private static class Defaults      // Default options
        {
            public const bool boGroup = true;
            public const bool boShowNames = true;
            public const bool boSkipEmptyCells = false;
            public const bool boAutoFitColumns = true;
            public const bool boToSameWorkbook = false;
            public const bool boToMultipleSheets = true;
        }
        /// <summary>
        /// Defaults are assigned before Load, so a missing registry key leaves every flag at its
        /// default.
        /// </summary>
        public AppOptions()     // Structure initilization
        {
            boGroup = Defaults.boGroup;
            boShowNames = Defaults.boShowNames;
            boSkipEmptyCells = Defaults.boSkipEmptyCells;
            boAutoFitColumns = Defaults.boAutoFitColumns;
            boToSameWorkbook = Defaults.boToSameWorkbook;
            boToMultipleSheets = Defaults.boToMultipleSheets;
            Load();
        }

        public void Load()      // Load settings from the Registry
        {
            RegistryKey key = null;
            try
            {
                // OpenSubKey opens read-only and returns null when the key does not exist yet, for
                // example before the first Save; then no field changes.
                key = RootKey.OpenSubKey(OptionsKey);
                if (key != null)
                {
                    // The stored DWORD comes back as an int, and Convert.ToBoolean turns any
                    // nonzero value into true, so 1 gives true and 0 gives false; an absent value
                    // falls back to the default.
                    boGroup         = Convert.ToBoolean(key.GetValue("Group", Defaults.boGroup));
                    boShowNames     = Convert.ToBoolean(key.GetValue("ShowNames", Defaults.boShowNames));
                    boSkipEmptyCells = Convert.ToBoolean(key.GetValue("SkipEmptyCells", Defaults.boSkipEmptyCells));
                    boAutoFitColumns = Convert.ToBoolean(key.GetValue("AutoFitColumns", Defaults.boAutoFitColumns));
                    boToSameWorkbook = Convert.ToBoolean(key.GetValue("ToSameWorkbook", Defaults.boToSameWorkbook));
                    boToMultipleSheets = Convert.ToBoolean(key.GetValue("ToMultipleSheets", Defaults.boToMultipleSheets));
                }
            }
            finally
            {
                if (key != null) key.Close();
            }
        }
        public void Save()      // Save settings to the Registry
        {
            RegistryKey key = null;
            try
            {
                // CreateSubKey opens the key for writing, creating it and any missing parent keys
                // first.
                key = RootKey.CreateSubKey(OptionsKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (key != null)
                {
                    // A bool written with DWord kind is stored as 1 or 0, which Load reads back.
                    key.SetValue("Group", boGroup, RegistryValueKind.DWord);
                    key.SetValue("ShowNames", boShowNames, RegistryValueKind.DWord);
                    key.SetValue("SkipEmptyCells", boSkipEmptyCells, RegistryValueKind.DWord);
                    key.SetValue("AutoFitColumns", boAutoFitColumns, RegistryValueKind.DWord);
                    key.SetValue("ToSameWorkbook", boToSameWorkbook, RegistryValueKind.DWord);
                    key.SetValue("ToMultipleSheets", boToMultipleSheets, RegistryValueKind.DWord);                    
                }
            }
            finally
            {
                if (key != null) key.Close();
            }
        }
    }

    internal class AppOptionsTemp
    {
        internal string stRangeAddress { get; set; }
        internal int inHeaderRows { get; set; }
        internal string stColumn { get; set; }
        internal bool boTable { get; set; }
        internal List<string> ListColumnsOff = new List<string>();

        /// <summary>
        /// Returns false while no address has been stored, even when the new address is null.
        /// </summary>
        internal bool CheckIsSameRange(string stRangeAddressNew) {
            return stRangeAddress != null && String.Compare(stRangeAddress, stRangeAddressNew) == 0;
        }
        internal void ResetIfRangeChanged(string stRangeAddressNew) {
            // String.Compare treats two nulls as equal, so null to null does not reset. Only the
            // header rows, column and off-list are cleared; stRangeAddress itself is not assigned
            // here.
            if (String.Compare(stRangeAddress, stRangeAddressNew) != 0) {
                inHeaderRows = 0;
                stColumn = null;
                ListColumnsOff.Clear();
            }
        }
        /// <summary>
        /// Returns a zero-based position from the one-based inIndex: a match with inIndex 3 gives
        /// 2. Falls back to 0 when no name matches.
        /// </summary>
        internal int GetColumnIndex(List<SourceColumn> SourceColumns)
        {
            foreach (SourceColumn sourceColumn in SourceColumns) {
                if(stColumn == sourceColumn.stColumn)
                    return sourceColumn.inIndex - 1;
            }
            return 0;
        }
        internal void SetColumnIndex(List<SourceColumn> SourceColumns, Int32 inColumn)
        {
            // inColumn is one-based, so 1 picks SourceColumns[0]; values outside 1..Count throw
            // ArgumentOutOfRangeException.
            stColumn = SourceColumns[inColumn - 1].stColumn;
        }

        internal void SaveListColumnsOff(List<SourceColumn> SourceColumns)
        {
            // Rebuilt on each call, so only the columns that are currently unchecked are
            // remembered.
            ListColumnsOff.Clear();
            foreach (SourceColumn sourceColumn in SourceColumns)
            {
                if (!sourceColumn.boUse)
                    ListColumnsOff.Add(sourceColumn.stColumn);
            }
        }

        /// <summary>
        /// Only sets boUse to false for listed names and never sets it to true, so every other
        /// column keeps its current state.
        /// </summary>
        internal void LoadListColumnsOff(List<SourceColumn> SourceColumns)
        {
            foreach (string stColumn in ListColumnsOff)
            {
                foreach (SourceColumn sourceColumn in SourceColumns)
                {
                    if (stColumn == sourceColumn.stColumn)
                    {
                        sourceColumn.boUse = false;
                        // Stops at the first column with that name, so later duplicates are left
                        // unchanged.
                        break;
                    }
                }
            }
        }
    }
    #endregion

    #region Delegates
    public delegate void DelegateProgressBarStep();
    #endregion
}
