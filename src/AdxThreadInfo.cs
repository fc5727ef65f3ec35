/*
 * Wraps one RexThreadClass object for the add-in's registration state and its about and trial
 * screens. The constructor creates the object and calls Method1 with the product key constants.
 * The properties read the object's state, and the services build a support mailto link and show
 * the about or trial form with it. Callers use a using block, as ShowHelpAbout does, so Dispose
 * runs Method3 and releases the COM object. If creation fails, an error box is shown and the state
 * properties fall back to false or zero.
 */
using System;
using System.Reflection;
using System.Globalization;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using AdxRexThread;
using Office = Microsoft.Office.Core;
using AddinExpress.AddIns.Templates;
using AddinExpress.AddIns.Common.XL;
using AddinExpress.AddIns.Common.Windows;

namespace AddinExpress.AddIns.XLExtractRows
{
    internal class AdxThreadInfo : IDisposable
    {
        /// <summary>
        /// Null when construction failed; ActivatedVersion and RegisteredVersion then read false
        /// and TrialDays reads 0.
        /// </summary>
        private RexThreadClass appObject = null;

        #region Internals

        internal RexThreadClass AppObject
        {
            get { return this.appObject; }
        }

        internal string InfRec
        {
            get
            {
                // Property5 is read by late binding through InvokeMember rather than through a
                // typed member, then cast to string.
                return (string) this.appObject.GetType().InvokeMember("Property5", BindingFlags.GetProperty, null, this.appObject, null);
            }
        }

        internal string DataPtr
        {
            get
            {
                // Property6 is read the same late-bound way as InfRec.
                return (string)this.appObject.GetType().InvokeMember("Property6", BindingFlags.GetProperty, null, this.appObject, null);
            }
        }

        internal bool ActivatedVersion
        {
            get { return (this.appObject != null && this.appObject.Property4); }
        }

        internal bool RegisteredVersion
        {
            get { return (this.appObject != null && this.appObject.Property3); }
        }

        internal int TrialDays
        {
            get { return (this.appObject != null ? this.appObject.Property7 : 0); }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Any exception from creating the object or from Method1 shows the reinstall message and
        /// leaves appObject null, so the add-in keeps running without it.
        /// </summary>
        internal AdxThreadInfo()
        {
            try
            {
                this.appObject = new RexThreadClass();
                if (this.appObject != null)
                    this.appObject.Method1(Consts.ProtKey, Consts.ProductKeyPrefix);
            }
            catch
            {
                MessageBox.Show(Consts.msgAdxThreadError,
                    Consts.ProductName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                this.appObject = null;
            }
        }

        /// <summary>
        /// As an explicit interface implementation, Dispose is reached only through IDisposable, as
        /// a using block does. Method3 is called before the COM reference is released.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (this.appObject != null)
            {
                this.appObject.Method3();
                AddinExpress.AddIns.Common.adxUtils.ReleaseComObject(this.appObject);
            }
        }

        #endregion

        #region Services

        internal string GenerateSupportMail()
        {
            string productCollectionName = string.Concat(Consts.ProductCollection_Name);
            // A non-empty collection name yields "ProductName (collection)"; otherwise
            // ProductNameWithCollectionName is used as the label.
            string productNameShortExtended = productCollectionName.Length > 0 ? string.Concat(Consts.ProductName, " (", productCollectionName, ")") : Consts.ProductNameWithCollectionName;
            string mailSubject = string.Empty;
            bool activatedVersion = this.ActivatedVersion;

            string uriFormat = Consts.SupportEmailRequestURI;
            string recipient = Consts.SupportMailAddress;

            string escapedSubject = Uri.EscapeUriString(string.Format("{0} version {1}/{2}",
                     productNameShortExtended,
                     String.Concat(Consts.ProductVersion.ToString(), Consts.RegSuffixes[activatedVersion]),
                     adxExcelUtils.Application.ProductVersion));

            // In the placeholders, {3} adds " 64-bit" for 64-bit Excel and {6} adds "MUI Pack "
            // when the UI and help language IDs differ. {7} is Excel's culture and {9} the Windows
            // user default locale, both by English name.
            string mailBodyText = "{0} ({1})\n{2}{3} ({4}) {5}, {6}Locale - {7}\n{8}, User locale - {9}";
            object[] mailBodyItems = {
                                         productNameShortExtended,
                                         String.Concat(Consts.ProductVersion.ToString(), Consts.RegSuffixes[activatedVersion]),
                                         adxExcelUtils.Application.ProductName,
                                         (adxExcelUtils.Application.Is64bit ? " 64-bit" : string.Empty),
                                         adxExcelUtils.Application.ProductVersion,
                                         adxExcelUtils.Application.ProductServicePack,
                                         adxExcelUtils.Application.excelApp.LanguageSettings.get_LanguageID(Office.MsoAppLanguageID.msoLanguageIDUI) != adxExcelUtils.Application.excelApp.LanguageSettings.get_LanguageID(Office.MsoAppLanguageID.msoLanguageIDHelp) ? "MUI Pack " : string.Empty,
                                         adxExcelUtils.Application.excelCulture.EnglishName,
                                         Environment.OSVersion.VersionString,
                                         new CultureInfo(WinAPI.GetUserDefaultLCID()).EnglishName
                                     };
            // The recipient, escaped subject and escaped body fill SupportEmailRequestURI; despite
            // its name, mailSubject holds the whole mailto link.
            mailSubject = string.Format(uriFormat,
                                    recipient,
                                    escapedSubject,
                                    Uri.EscapeUriString(string.Format(mailBodyText, mailBodyItems)));
            return mailSubject;
        }

        internal DialogResult ShowAboutForm()
        {
            return this.ShowAboutForm(null);
        }

        /// <summary>
        /// With a control, the form is created centred in it; otherwise it uses its own default
        /// position. Either way it is shown modally and its result is returned.
        /// </summary>
        internal DialogResult ShowAboutForm(Control centerInControl)
        {
            // The about data carries the version string and the helper object itself, which is
            // null if construction failed.
            RegistratorInfo ri = new RegistratorInfo(
                Consts.ProductNameLong,
                this.GenerateSupportMail(),
                "http://www.samplesoft.example/convert-rows-columns-excel/index.php?r1=visitsite&r2=xl-rows-to-columns&r3=about",
                Consts.ProductBuyPage,
                Consts.ProductVersion.ToString(),
                Consts.ProductHelpFilePath,
                this.appObject);

            aboutForm fm = null;
            if (centerInControl != null)
                fm = new aboutForm(ri, centerInControl);
            else
                fm = new aboutForm(ri);

            DialogResult dr = fm.ShowDialog();
            fm = null;
            return dr;
        }

        internal DialogResult ShowTrialForm()
        {
           // Same data as the about form, except the home page constant and the uninstall code
           // fill the link and version slots.
           RegistratorInfo ri = new RegistratorInfo(
                Consts.ProductNameLong,
                this.GenerateSupportMail(),
                Consts.ProductHomePage,
                Consts.ProductBuyPage,
                Consts.ProductUninstallCode,
                Consts.ProductHelpFilePath,
                this.appObject);

            trialForm fm = new trialForm(ri);
            DialogResult dr = fm.ShowDialog();
            fm = null;
            return dr;
        }

        #endregion


    }
}
