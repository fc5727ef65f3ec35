/*
 * Holds the add-in's fixed strings and numbers: column-name formats, product names and links, the
 * support mail format, product key values and user messages. It also has a few values computed
 * from the executing assembly's location and version. AdxThreadInfo and AddinModule read these for
 * the support mail, the about and trial forms, error boxes and help.
 */
using System;
using System.IO;
using System.Resources;
using System.Reflection;
using AddinExpress.AddIns.Common;
using System.Collections.Generic;

namespace AddinExpress.AddIns.XLExtractRows
{
    internal class Consts
    {
        /// <summary>
        /// Example: column 3 becomes "(Column 3)" when the range has a header row and "Column 3"
        /// when it has none.
        /// </summary>
        public const string COLUMN_NAME_FORMAT_IF_HAS_HEADER = "(Column {0})";
        public const string COLUMN_NAME_FORMAT_IF_NO_HEADER = "Column {0}";
        public const string msgErrorProtectedSheet = "";
        public const string ProductCollection_Name = "";
        public const bool ProductCollection_State = false;
        public const string ProductCollection_StateSuffixName = "";
        public const string HelpFilename = "help.chm";
        /// <summary>
        /// Passed with ProductKeyPrefix to RexThreadClass.Method1 when an AdxThreadInfo is created.
        /// </summary>
        public const string ProtKey = "Add-in Express\\Extract Data for Excel";
        public const string ProductKeyPrefix = "EXTR2";
        public const string ProductBuyPage = "http://www.samplesoft.example/purchase/index.php?r1=purchase&r2=xl-rows-to-columns&r3=about";
        public const string ProductHomePage = "http://www.samplesoft.example/convert-rows-columns-excel/index.php?r1=visitsite&r2=xl-rows-to-columns&r3=about";
        public const string ProductUninstallCode = "{43A73E22-F798-4430-9DE7-C305CAA83C3D}";
        /// <summary>
        /// The leading spaces let these be appended straight to a product name.
        /// </summary>
        public const string ProductHostName = " for Microsoft Excel";
        public const string ProductHostNameShort = " for Excel";
        public const string ProductNameAblebitsPrefix = "SampleSoft.example";
        public const string ProductNameShort = "Extract Data";
        public const string ProductName = "Extract Data for Microsoft Excel";
        public const string ProductNameLong = "SampleSoft.example Extract Data for Microsoft Excel";
        public const string SupportMailAddress = "support@samplesoft.example";
        /// <summary>
        /// In the format, {0} is the recipient, {1} the subject and {2} the body;
        /// GenerateSupportMail escapes the subject and body before inserting them.
        /// </summary>
        public const string SupportEmailRequestURI = "mailto:{0}?subject={1}&body={2}";

        /// <summary>
        /// Standard Win32 base numbers for private window messages.
        /// </summary>
        public const int WM_USER = 0x0400;
        public const int WM_APP = 0x8000;                   

        /// <summary>
        /// Keyed by AdxThreadInfo.ActivatedVersion: false gives T and true gives R, appended to the
        /// version string in the support mail.
        /// </summary>
        public static readonly Dictionary<bool, string> RegSuffixes = new Dictionary<bool, string> {  {false,"T"},  {true,"R"} };

        #region Messages

        /// <summary>
        /// The two protected-sheet texts differ only in the route they name for unprotecting a
        /// sheet: a menu path in one, a ribbon path in the other.
        /// </summary>
        public const string msgErrorProtectedSheet_Excel2000 = @"You can not use the Extract Data on a protected sheet!

To unprotect the sheet go to Tools -> Protection -> Unprotect Sheet.
You may be prompted for a password.";

        public const string msgErrorProtectedSheet_Excel2007 = @"You can not use the Extract Data on a protected sheet!

To unprotect the sheet go to
Review tab -> Changes group -> Unprotect Sheet button.
You may be prompted for a password.";

        /// <summary>
        /// Selection and range warnings for the extraction; the range warning asks for one
        /// contiguous block with at least two data rows.
        /// </summary>
        public const string msgErrorWrongSelection = "Extract Data cannot process this selection!\nSelect a single cell within a data range and try again.";
        public const string msgWarningRangeContainsNOData = "The Extract Data cannot process the selected range.\nPlease, make sure the selection contains any data and try again.";
        public const string msgWarningSelectValidRange = "Please select the valid range.";
        public const string msgWarningRangeIsNotValid = "Range for search is not valid!\nIt must contain one block of contiguous cells and at least two data rows.";

        public const int TRIAL_MIN_DAYS_LEFT = 1;

        /// <summary>
        /// Shown by the AdxThreadInfo constructor when its helper object cannot be created or
        /// started; it ends with the support address.
        /// </summary>
        internal static string msgAdxThreadError = 
              "   The add-in cannot load one of its dlls. " + "\n" +
              "   Please close Excel and try to reinstall the add-in. " + "\n\n" +
              "   If this does not help, please contact us at: " 
              + Consts.SupportMailAddress;

        public const string msgWarningInputBoxFailed = "Application.InputBox has returned value of unexpected type.";

        #endregion

        #region Properties

        /// <summary>
        /// Returns ProductNameLong; GenerateSupportMail falls back to it when no collection name is
        /// set.
        /// </summary>
        public static string ProductNameWithCollectionName
        {
            get
            {
                return ProductNameLong;
            }
        }

        /// <summary>
        /// The help file sits beside the add-in assembly; the path is recomputed on each read.
        /// </summary>
        public static string ProductHelpFilePath
        {
            get { return Path.Combine(adxUtils.GetAssemblyDirectory(typeof(Consts).Assembly), Consts.HelpFilename); }
        }

        public static string ProductDirectory
        {
            get { return adxUtils.GetAssemblyDirectory(typeof(Consts).Assembly); }
        }

        /// <summary>
        /// Read from the assembly's metadata, so the about form and the support mail report the
        /// build's assembly version.
        /// </summary>
        public static Version ProductVersion
        {
            get { return typeof(Consts).Assembly.GetName().Version; }
        }

        /// <summary>
        /// Built anew on each access from the short product name and the version string.
        /// </summary>
        public static string msgNotSupportedVersion
        {
            get
            {
                string msgNotSupportedVersion = string.Empty;
                msgNotSupportedVersion = adxOfficeUtils.GetNotSupportedVersionMessage(Consts.ProductNameShort, Consts.ProductVersion.ToString());
                return msgNotSupportedVersion;
            }
        }

        #endregion

    }
}
