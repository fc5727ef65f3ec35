// Stand-in for the add-in framework (AddinExpress.MSO) and for the part of the host that loads
// an add-in: it connects an ADXAddinModule to the Excel stand-in, forwards Excel's events, shows
// the module's ribbon and command-bar controls in Excel's main window and raises their clicks.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.MSO
{
    public enum ADXOfficeHostApp { ohaExcel = 1 }
    public enum ADXMsoButtonStyle { adxMsoButtonAutomatic, adxMsoButtonIcon, adxMsoButtonCaption, adxMsoButtonIconAndCaption }
    public enum ADXRibbons { rtExcelWorkbook = 1 }
    public enum ADXRibbonXControlSize { rxcsRegular, rxcsLarge }
    public enum OfficeColorScheme { Unknown, Blue, Silver, Black }

    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXClick_EventHandler(object sender);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXError_EventHandler(ADXErrorEventArgs e);
    public delegate void ADXSendMessage_EventHandler(object sender, ADXSendMessageEventArgs e);
    public delegate void OfficeColorSchemeChanged_EventHandler(object sender, OfficeColorScheme theme);
    public delegate void ADXHostActiveObject_EventHandler(object sender, object hostObj);
    public delegate void ADXHostWindow_EventHandler(object sender, object hostObj, object window);

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public class ADXErrorEventArgs : EventArgs
    {
        public ADXErrorEventArgs(Exception error) { ADXError = error; }
        public Exception ADXError { get; private set; }
        public bool Handled { get; set; }
    }

    public class ADXSendMessageEventArgs : EventArgs
    {
        public ADXSendMessageEventArgs(int message, IntPtr wParam, IntPtr lParam) { Message = message; WParam = wParam; LParam = lParam; }
        public int Message { get; private set; }
        public IntPtr WParam { get; private set; }
        public IntPtr LParam { get; private set; }
    }

    /// <summary>A control the host shows in Excel's window; Caption and Enabled follow to it.</summary>
    public abstract class ADXControl : Component
    {
        private string caption;
        private bool enabled = true;
        internal ToolStripItem Item;
        protected ADXControl(IContainer container) { if (container != null) container.Add(this); }
        public string Caption { get { return caption; } set { caption = value; if (Item != null) Item.Text = value; } }
        public bool Enabled { get { return enabled; } set { enabled = value; if (Item != null) Item.Enabled = value; } }
        public string ControlTag { get; set; }
        public int UpdateCounter { get; set; }
        internal abstract void RaiseClick();
    }

    public class ADXCommandBarControlCollection : List<ADXControl>
    {
        public new int Add(ADXControl control) { base.Add(control); return Count - 1; }
    }

    public class ADXRibbonControlCollection<T> : List<T>
    {
        public new int Add(T control) { base.Add(control); return Count - 1; }
    }

    public class ADXCommandBarButton : ADXControl
    {
        public ADXCommandBarButton(IContainer container) : base(container) { }
        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXMsoButtonStyle Style { get; set; }
        public string TooltipText { get; set; }
        public event ADXClick_EventHandler Click;
        internal override void RaiseClick() { if (Click != null) Click(this); }
    }

    public class ADXCommandBarPopup : ADXControl
    {
        public ADXCommandBarPopup(IContainer container) : base(container) { Controls = new ADXCommandBarControlCollection(); }
        public int AfterID { get; set; }
        public ADXCommandBarControlCollection Controls { get; private set; }
        internal override void RaiseClick() { }
    }

    public class ADXCommandBar : Component
    {
        public ADXCommandBar(IContainer container) { container.Add(this); Controls = new ADXCommandBarControlCollection(); }
        public string CommandBarName { get; set; }
        public string CommandBarTag { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public int UpdateCounter { get; set; }
        public ADXCommandBarControlCollection Controls { get; private set; }
    }

    public class ADXRibbonTab : Component
    {
        public ADXRibbonTab(IContainer container) { container.Add(this); Controls = new ADXRibbonControlCollection<ADXRibbonGroup>(); }
        public string Caption { get; set; }
        public string Id { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public bool Shared { get; set; }
        public ADXRibbonControlCollection<ADXRibbonGroup> Controls { get; private set; }
    }

    public class ADXRibbonGroup : Component
    {
        public ADXRibbonGroup(IContainer container) { container.Add(this); Controls = new ADXRibbonControlCollection<ADXRibbonButton>(); }
        public string Caption { get; set; }
        public string Id { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public bool Shared { get; set; }
        public ADXRibbonControlCollection<ADXRibbonButton> Controls { get; private set; }
    }

    public class ADXRibbonButton : ADXControl, IRibbonControl
    {
        public ADXRibbonButton(IContainer container) : base(container) { }
        public string Id { get; set; }
        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public string ScreenTip { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public event ADXRibbonOnAction_EventHandler OnClick;
        internal override void RaiseClick() { if (OnClick != null) OnClick(this, this, false); }
    }

    public class ADXExcelAppEvents : Component
    {
        public ADXExcelAppEvents(IContainer container) { container.Add(this); }
        public event ADXHostActiveObject_EventHandler SheetActivate, SheetDeactivate;
        public event ADXHostWindow_EventHandler WindowActivate, WindowDeactivate, WindowResize;

        internal void Hook(ADXAddinModule module, Excel.Application app, bool on)
        {
            Excel.AppEvents_SheetEventHandler activate = sh => module.Guard(() => { if (SheetActivate != null) SheetActivate(this, sh); });
            Excel.AppEvents_SheetEventHandler deactivate = sh => module.Guard(() => { if (SheetDeactivate != null) SheetDeactivate(this, sh); });
            Excel.AppEvents_WindowEventHandler winActivate = (wb, wn) => module.Guard(() => { if (WindowActivate != null) WindowActivate(this, wb, wn); });
            Excel.AppEvents_WindowEventHandler winDeactivate = (wb, wn) => module.Guard(() => { if (WindowDeactivate != null) WindowDeactivate(this, wb, wn); });
            Excel.AppEvents_WindowEventHandler winResize = (wb, wn) => module.Guard(() => { if (WindowResize != null) WindowResize(this, wb, wn); });
            if (on)
            {
                app.SheetActivate += activate; app.SheetDeactivate += deactivate;
                app.WindowActivate += winActivate; app.WindowDeactivate += winDeactivate; app.WindowResize += winResize;
                unhook = () =>
                {
                    app.SheetActivate -= activate; app.SheetDeactivate -= deactivate;
                    app.WindowActivate -= winActivate; app.WindowDeactivate -= winDeactivate; app.WindowResize -= winResize;
                };
            }
            else if (unhook != null) unhook();
        }
        private Action unhook;
    }

    public class ADXAddinModule : Component
    {
        private static ADXAddinModule currentInstance;
        private OfficeColorScheme colorScheme = OfficeColorScheme.Blue;
        private readonly List<Control> shownControls = new List<Control>();

        public ADXAddinModule() { currentInstance = this; }

        public static ADXAddinModule CurrentInstance { get { return currentInstance; } }
        public string AddinName { get; set; }
        public string Namespace { get; set; }
        public bool RegisterForAllUsers { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public object HostApplication { get; private set; }
        public string RegistryKey { get { return @"Software\" + AddinName; } }

        public OfficeColorScheme OfficeColorScheme
        {
            get { return colorScheme; }
            set { colorScheme = value; Guard(() => { if (OfficeColorSchemeChanged != null) OfficeColorSchemeChanged(this, value); }); }
        }

        public event ADXEvents_EventHandler AddinInitialize, AddinStartupComplete, AddinFinalize;
        public event ADXError_EventHandler OnError;
        public event ADXSendMessage_EventHandler OnSendMessage;
        public event OfficeColorSchemeChanged_EventHandler OfficeColorSchemeChanged;

        public virtual IContainer GetContainer() { return null; }

        public virtual void UninstallControls()
        {
            foreach (Control control in shownControls) control.Dispose();
            shownControls.Clear();
        }

        private static string AddinsKey(Type t)
        {
            var progId = (ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute));
            return @"Software\Microsoft\Office\Excel\Addins\" + (progId != null ? progId.Value : t.FullName);
        }

        /// <summary>Registers the add-in for Excel under the current user.</summary>
        public static void ADXRegister(Type t)
        {
            // Only the Office add-ins key is written, under the current user; no COM class is
            // registered, whereas Office creates a COM add-in through its registered ProgID and
            // class.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinsKey(t)))
            {
                key.SetValue("FriendlyName", t.FullName);
                key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                key.SetValue("CLSID", "{" + t.GUID.ToString().ToUpperInvariant() + "}");
            }
        }

        public static void ADXUnregister(Type t)
        {
            Registry.CurrentUser.DeleteSubKeyTree(AddinsKey(t), false);
        }

        /// <summary>Posts the message; OnSendMessage is raised from Excel's message loop.</summary>
        public void SendMessage(int message, IntPtr wParam, IntPtr lParam)
        {
            Form window = ((Excel.Application)HostApplication).MainWindow;
            IntPtr handle = window.Handle;
            window.BeginInvoke((Action)(() => Guard(() => { if (OnSendMessage != null) OnSendMessage(this, new ADXSendMessageEventArgs(message, wParam, lParam)); })));
        }

        /// <summary>Runs an add-in handler as the host does: an exception goes to OnError as the
        /// InnerException of ADXError, and is shown when no handler takes it.</summary>
        internal void Guard(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                Report(ex);
            }
        }

        private void Report(Exception ex)
        {
            var e = new ADXErrorEventArgs(new Exception("An add-in handler has thrown an exception.", ex));
            if (OnError != null) OnError(e);
            if (!e.Handled) MessageBox.Show(ex.ToString(), AddinName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>Exceptions from the add-in's forms' event handlers are the add-in's too.</summary>
        private void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs e) { Report(e.Exception); }

        private IEnumerable<T> Parts<T>()
        {
            IContainer container = GetContainer();
            return container == null ? Enumerable.Empty<T>() : container.Components.OfType<T>();
        }

        /// <summary>The host's side of loading: Excel connects the add-in to itself.</summary>
        public void Connect(Excel.Application application)
        {
            HostApplication = application;
            System.Windows.Forms.Application.ThreadException += OnThreadException;
            foreach (ADXExcelAppEvents events in Parts<ADXExcelAppEvents>()) events.Hook(this, application, true);
            Form window = application.MainWindow;
            foreach (ADXCommandBar bar in Parts<ADXCommandBar>())
            {
                // In Excel 2007 and later, command-bar controls from an add-in appear on the
                // ribbon's Add-ins tab; this stub instead docks each bar as its own strip in the
                // main window, with "Worksheet Menu Bar" drawn as a menu.
                ToolStrip strip = bar.CommandBarName == "Worksheet Menu Bar" ? new MenuStrip() : new ToolStrip();
                strip.Name = bar.CommandBarName;
                foreach (ADXControl control in bar.Controls) strip.Items.Add(Show(control, strip is MenuStrip));
                Add(window, strip);
            }
            foreach (ADXRibbonTab tab in Parts<ADXRibbonTab>())
            {
                // Each ribbon tab becomes a tool strip here, with text labels for the tab and its
                // groups, where Excel would show it as a tab of its ribbon.
                var strip = new ToolStrip { Name = tab.Id, ImageScalingSize = new Size(32, 32) };
                strip.Items.Add(new ToolStripLabel(tab.Caption + ":"));
                foreach (ADXRibbonGroup group in tab.Controls)
                {
                    strip.Items.Add(new ToolStripLabel(group.Caption) { ForeColor = SystemColors.GrayText });
                    foreach (ADXRibbonButton button in group.Controls) strip.Items.Add(Show(button, false));
                }
                Add(window, strip);
            }
            // Both events are raised at once here, right after the controls are built; in Office,
            // AddinStartupComplete comes with the host's OnStartupComplete call, once Excel has
            // finished starting.
            Guard(() => { if (AddinInitialize != null) AddinInitialize(this, EventArgs.Empty); });
            Guard(() => { if (AddinStartupComplete != null) AddinStartupComplete(this, EventArgs.Empty); });
        }

        public void Disconnect()
        {
            Guard(() => { if (AddinFinalize != null) AddinFinalize(this, EventArgs.Empty); });
            foreach (ADXExcelAppEvents events in Parts<ADXExcelAppEvents>()) events.Hook(this, (Excel.Application)HostApplication, false);
            System.Windows.Forms.Application.ThreadException -= OnThreadException;
            UninstallControls();
        }

        private void Add(Form window, ToolStrip strip)
        {
            strip.Dock = DockStyle.Top;
            window.Controls.Add(strip);
            strip.BringToFront();
            shownControls.Add(strip);
        }

        private ToolStripItem Show(ADXControl control, bool menu)
        {
            ToolStripItem item;
            var popup = control as ADXCommandBarPopup;
            if (popup != null)
            {
                var menuItem = new ToolStripMenuItem();
                foreach (ADXControl child in popup.Controls) menuItem.DropDownItems.Add(Show(child, true));
                item = menuItem;
            }
            else
            {
                item = menu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
                var button = control as ADXCommandBarButton;
                var ribbonButton = control as ADXRibbonButton;
                ImageList images = button != null ? button.ImageList : ribbonButton.ImageList;
                int index = button != null ? button.Image : ribbonButton.Image;
                if (images != null && index >= 0 && index < images.Images.Count) item.Image = images.Images[index];
                item.ToolTipText = button != null ? button.TooltipText : ribbonButton.ScreenTip;
                item.DisplayStyle = button != null && button.Style == ADXMsoButtonStyle.adxMsoButtonIcon ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText;
                item.Click += (s, e) => Guard(control.RaiseClick);
            }
            item.Text = control.Caption;
            item.Enabled = control.Enabled;
            control.Item = item;
            return item;
        }
    }
}
