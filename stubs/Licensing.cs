// Stand-in for the licence object (AdxRexThread) and the maker's registration templates
// (AddinExpress.AddIns.Templates): the licence is never registered nor activated, activation
// accepts no code, and trial days stay 0 unless a test's own call sets them.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using AdxRexThread;

namespace AdxRexThread
{
    public class RexThreadClass
    {
        /// <summary>Trial days left for every licence object; only a test's own call sets it.</summary>
        public static int TrialDaysLeft { get; set; }

        public string ProtectionKey { get; private set; }
        public bool Property3 { get { return false; } }
        public bool Property4 { get { return false; } }
        public string Property5 { get { return ""; } }
        public string Property6 { get { return ""; } }
        public int Property7 { get { return TrialDaysLeft; } }

        public void Method1(string protKey, string productKeyPrefix) { ProtectionKey = protKey + "\\" + productKeyPrefix; }
        public void Method3() { ProtectionKey = null; }

        /// <summary>The activation dialog: it asks for a code and accepts none.</summary>
        public void Method2(string productName, string helpFile, string hostName)
        {
            using (var form = AddinExpress.AddIns.Templates.Dialogs.Create(productName + " activation", "Enter your activation code:"))
            {
                var code = new TextBox { Name = "Code", Dock = DockStyle.Top };
                form.Controls.Add(code);
                code.BringToFront();
                if (form.ShowDialog() == DialogResult.OK)
                    MessageBox.Show("The activation code is not valid.", productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}

namespace AddinExpress.AddIns.Templates
{
    public class RegistratorInfo
    {
        public RegistratorInfo(string productNameLong, string supportMailUri, string homePage, string buyPage, string versionOrUninstallCode, string helpFile, object appObject)
        {
            ProductNameLong = productNameLong; SupportMailUri = supportMailUri; HomePage = homePage; BuyPage = buyPage;
            VersionOrUninstallCode = versionOrUninstallCode; HelpFile = helpFile; AppObject = appObject as RexThreadClass;
        }
        public string ProductNameLong { get; private set; }
        public string SupportMailUri { get; private set; }
        public string HomePage { get; private set; }
        public string BuyPage { get; private set; }
        public string VersionOrUninstallCode { get; private set; }
        public string HelpFile { get; private set; }
        public RexThreadClass AppObject { get; private set; }
        internal string LicenceState
        {
            get
            {
                if (AppObject != null && AppObject.Property3 && AppObject.Property4) return "Licensed to " + AppObject.Property5;
                int days = AppObject == null ? 0 : AppObject.Property7;
                return days > 0 ? string.Format("Trial version: {0} days left", days) : "Your trial period has expired.";
            }
        }
    }

    internal static class Dialogs
    {
        /// <summary>A plain dialog with a message, OK and Cancel.</summary>
        internal static Form Create(string title, string text)
        {
            var form = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, ClientSize = new Size(360, 150), StartPosition = FormStartPosition.CenterScreen, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            form.Controls.Add(new Label { Name = "Message", Text = text, Dock = DockStyle.Fill, Padding = new Padding(8) });
            form.Controls.Add(buttons);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            return form;
        }

        internal static LinkLabel Link(string text, string target)
        {
            var link = new LinkLabel { Text = text, Dock = DockStyle.Top, Height = 20 };
            link.LinkClicked += (s, e) => Process.Start(target);
            return link;
        }
    }

    public class aboutForm : Form
    {
        public aboutForm(RegistratorInfo info) : this(info, null) { }

        public aboutForm(RegistratorInfo info, Control centerIn)
        {
            Text = "About " + info.ProductNameLong;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(380, 170);
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            StartPosition = centerIn == null ? FormStartPosition.CenterScreen : FormStartPosition.Manual;
            if (centerIn != null)
            {
                Rectangle r = centerIn.RectangleToScreen(centerIn.ClientRectangle);
                Location = new Point(r.Left + (r.Width - Width) / 2, r.Top + (r.Height - Height) / 2);
            }
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(Dialogs.Link("Support", info.SupportMailUri));
            Controls.Add(Dialogs.Link("Buy now", info.BuyPage));
            Controls.Add(Dialogs.Link("Home page", info.HomePage));
            Controls.Add(new Label { Name = "Licence", Text = info.LicenceState, Dock = DockStyle.Top, Padding = new Padding(8, 0, 0, 0) });
            Controls.Add(new Label { Name = "Product", Text = info.ProductNameLong + "\nVersion " + info.VersionOrUninstallCode, Dock = DockStyle.Top, Height = 40, Padding = new Padding(8, 8, 0, 0) });
            Controls.Add(ok);
            AcceptButton = CancelButton = ok;
        }
    }

    /// <summary>Trial days left or expiry, with Buy, Enter code and Close; OK only once the licence
    /// object reports registered and activated.</summary>
    public class trialForm : Form
    {
        public trialForm(RegistratorInfo info)
        {
            Text = info.ProductNameLong;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(380, 120);
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            var close = new Button { Text = "Close", DialogResult = DialogResult.Cancel };
            var enterCode = new Button { Text = "Enter code", AutoSize = true };
            var buy = new Button { Text = "Buy" };
            buy.Click += (s, e) => Process.Start(info.BuyPage);
            enterCode.Click += (s, e) =>
            {
                if (info.AppObject == null) return;
                info.AppObject.Method2(info.ProductNameLong, info.HelpFile, "Excel");
                if (info.AppObject.Property3 && info.AppObject.Property4) DialogResult = DialogResult.OK;
            };
            buttons.Controls.AddRange(new Control[] { close, enterCode, buy });
            Controls.Add(new Label { Name = "Message", Text = info.LicenceState, Dock = DockStyle.Fill, Padding = new Padding(8) });
            Controls.Add(buttons);
            CancelButton = close;
        }
    }

    public static class specialOffer
    {
        public static void Execute()
        {
            using (Form form = Dialogs.Create("Special offer", "Buy the full version now and keep all your work going."))
            {
                form.Controls.Add(Dialogs.Link("Buy now", "http://www.samplesoft.example/purchase/"));
                form.ShowDialog();
            }
        }
    }
}

namespace AddIns.Templates.Properties
{
    /// <summary>The templates' resources: the wizard background of each skin ("skin_wizard_big_bg").</summary>
    public class Resources
    {
        private static ResourceManager resourceManager;
        public static ResourceManager ResourceManager
        {
            get { return resourceManager ?? (resourceManager = new ResourceManager("AddIns.Templates.Properties.Resources", typeof(Resources).Assembly)); }
        }
        public static CultureInfo Culture { get; set; }
    }
}
