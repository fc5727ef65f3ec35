// Stand-in for the DevExpress WinForms controls the wizard is built from: thin classes over the
// WinForms controls that do the same work, with the members the wizard and its designer file use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { Default, True, False }
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum VertAlignment { Default, Top, Center, Bottom }
    public enum WordWrap { Default, Wrap, NoWrap }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseImage { get; set; }
    }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
        public VertAlignment VAlignment { get; set; }
        public WordWrap WordWrap { get; set; }
    }

    /// <summary>Colours and font; when it belongs to a control, they go to that control.</summary>
    public class AppearanceObject
    {
        private readonly Control owner;
        private Color backColor, foreColor;
        private Font font;
        public AppearanceObject() : this(null) { }
        internal AppearanceObject(Control owner) { this.owner = owner; Options = new AppearanceOptions(); TextOptions = new TextOptions(); }
        public AppearanceOptions Options { get; private set; }
        public TextOptions TextOptions { get; private set; }
        public Color BackColor { get { return backColor; } set { backColor = value; if (owner != null) owner.BackColor = value; } }
        public Color ForeColor { get { return foreColor; } set { foreColor = value; if (owner != null) owner.ForeColor = value; } }
        public Font Font { get { return font; } set { font = value; if (owner != null) owner.Font = value; } }
    }

    public class SerializableAppearanceObject : AppearanceObject { }

    public class KeyShortcut
    {
        public KeyShortcut(Keys key) { Key = key; }
        public Keys Key { get; private set; }
    }

    public class ToolTipControlInfo
    {
        public ToolTipControlInfo(object obj, string text) { Object = obj; Text = text; }
        public object Object { get; private set; }
        public string Text { get; private set; }
    }

    public class ToolTipControllerGetActiveObjectInfoEventArgs : EventArgs
    {
        public ToolTipControllerGetActiveObjectInfoEventArgs(Control control, Point position) { SelectedControl = control; ControlMousePosition = position; }
        public Control SelectedControl { get; private set; }
        public Point ControlMousePosition { get; private set; }
        public ToolTipControlInfo Info { get; set; }
    }

    public delegate void ToolTipControllerGetActiveObjectInfoEventHandler(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e);

    /// <summary>Asks its handler what to show for the point under the mouse, and shows it.</summary>
    public class ToolTipController : Component
    {
        private readonly ToolTip tip = new ToolTip();
        public ToolTipController(IContainer container) { container.Add(this); }
        public event ToolTipControllerGetActiveObjectInfoEventHandler GetActiveObjectInfo;
        internal void Attach(Control control)
        {
            control.MouseMove += (s, e) =>
            {
                var args = new ToolTipControllerGetActiveObjectInfoEventArgs(control, e.Location);
                if (GetActiveObjectInfo != null) GetActiveObjectInfo(this, args);
                string text = args.Info == null ? null : args.Info.Text;
                if (tip.GetToolTip(control) != (text ?? "")) tip.SetToolTip(control, text);
            };
        }
        protected override void Dispose(bool disposing) { if (disposing) tip.Dispose(); base.Dispose(disposing); }
    }
}

namespace DevExpress.Utils.Drawing
{
    public class GraphicsCache : IDisposable
    {
        public GraphicsCache(Graphics graphics) { Graphics = graphics; }
        public Graphics Graphics { get; private set; }
        public void Dispose() { Graphics = null; }
    }
}

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, WindowsXP, Skin }

    /// <summary>A skin is a named style; changing the name raises StyleChanged.</summary>
    public class UserLookAndFeel
    {
        private static readonly UserLookAndFeel defaultLookAndFeel = new UserLookAndFeel();
        private string skinName = "DevExpress Style";
        public static UserLookAndFeel Default { get { return defaultLookAndFeel; } }
        public LookAndFeelStyle Style { get; set; }
        public bool UseDefaultLookAndFeel { get; set; }
        public event EventHandler StyleChanged;
        public string SkinName
        {
            get { return skinName; }
            set
            {
                if (value == skinName) return;
                skinName = value;
                if (StyleChanged != null) StyleChanged(this, EventArgs.Empty);
            }
        }
        public void SetSkinStyle(string skinName) { SkinName = skinName; }
    }

    public class DefaultLookAndFeel : Component
    {
        public DefaultLookAndFeel(IContainer container) { container.Add(this); }
        public UserLookAndFeel LookAndFeel { get { return UserLookAndFeel.Default; } }
    }
}

namespace DevExpress.Skins
{
    public class Skin
    {
        internal Skin(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>Knows the skins of the registered skin assemblies (a public static Skins list).</summary>
    public class SkinManager
    {
        private static readonly SkinManager defaultManager = new SkinManager();
        internal readonly HashSet<string> Skins = new HashSet<string> { "DevExpress Style" };
        public static SkinManager Default { get { return defaultManager; } }
        public void RegisterAssembly(Assembly assembly)
        {
            foreach (Type type in assembly.GetExportedTypes().Where(t => t.Namespace == "DevExpress.UserSkins"))
            {
                FieldInfo field = type.GetField("Skins", BindingFlags.Public | BindingFlags.Static);
                if (field != null) Skins.UnionWith((string[])field.GetValue(null));
            }
        }
    }

    public static class CommonSkins
    {
        /// <summary>The look and feel's skin, or the default skin when its name was never registered.</summary>
        public static Skin GetSkin(UserLookAndFeel lookAndFeel)
        {
            return new Skin(SkinManager.Default.Skins.Contains(lookAndFeel.SkinName) ? lookAndFeel.SkinName : "DevExpress Style");
        }
    }
}

namespace DevExpress.UserSkins
{
    /// <summary>The add-in's skin assembly.</summary>
    public class AblebitsSP
    {
        public static readonly string[] Skins = { "Ablebits_Blue1", "Ablebits_Silver", "Ablebits_Black", "Ablebits_MetroXL" };
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }
    public enum ButtonPredefines { Ellipsis, Glyph, Combo, Close }
    public enum CheckStyles { Standard, Radio }
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind) { Kind = kind; Visible = Enabled = true; }
        /// <summary>
        /// This constructor keeps the kind, caption, width, enabled and visible flags, image,
        /// shortcut and tool tip. It drops isLeft, imageLocation, appearance, tag, superTip and
        /// enableImageTransparency, which the DevExpress EditorButton keeps as properties.
        /// </summary>
        public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft, ImageLocation imageLocation, Image image, KeyShortcut shortcut, AppearanceObject appearance, string toolTip, object tag, object superTip, bool enableImageTransparency)
        {
            Kind = kind; Caption = caption; Width = width; Enabled = enabled; Visible = visible; Image = image; Shortcut = shortcut; ToolTip = toolTip;
        }
        public ButtonPredefines Kind { get; private set; }
        public string Caption { get; private set; }
        public int Width { get; private set; }
        public bool Enabled { get; private set; }
        public bool Visible { get; private set; }
        public Image Image { get; private set; }
        public KeyShortcut Shortcut { get; private set; }
        public string ToolTip { get; private set; }
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; private set; }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
}

namespace DevExpress.XtraEditors.ViewInfo
{
    public class CheckEditViewInfo
    {
        public Rectangle Bounds { get; set; }
        public object EditValue { get; set; }
        internal ButtonState State { get; private set; }
        public void CalcViewInfo(Graphics g) { State = EditValue is bool && (bool)EditValue ? ButtonState.Checked : ButtonState.Normal; }
    }
}

namespace DevExpress.XtraEditors.Drawing
{
    public class ControlGraphicsInfoArgs
    {
        public ControlGraphicsInfoArgs(CheckEditViewInfo viewInfo, GraphicsCache cache, Rectangle bounds) { ViewInfo = viewInfo; Cache = cache; Bounds = bounds; }
        public CheckEditViewInfo ViewInfo { get; private set; }
        public GraphicsCache Cache { get; private set; }
        public Rectangle Bounds { get; private set; }
    }

    public class CheckEditPainter
    {
        public void Draw(ControlGraphicsInfoArgs e) { ControlPaint.DrawCheckBox(e.Cache.Graphics, e.Bounds, e.ViewInfo.State | ButtonState.Flat); }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : Component, ISupportInitialize
    {
        internal Control Owner;
        public string Name { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RepositoryItemButtonEdit : RepositoryItem
    {
        private readonly List<EditorButton> buttons = new List<EditorButton>();
        public List<EditorButton> Buttons { get { return buttons; } }
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        internal RepositoryItemComboBox(ComboBox owner) { Owner = owner; }
        public ComboBox.ObjectCollection Items { get { return ((ComboBox)Owner).Items; } }
        /// <summary>
        /// This property can only be set in this stub, while DevExpress can also read it back. Here
        /// DisableTextEditor and HideTextEditor both become a plain drop-down list, whereas
        /// DevExpress hides the text box for HideTextEditor.
        /// </summary>
        public TextEditStyles TextEditStyle
        {
            set { ((ComboBox)Owner).DropDownStyle = value == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList; }
        }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        public RepositoryItemCheckEdit() { AppearanceFocused = new AppearanceObject(); RadioGroupIndex = -1; }
        public AppearanceObject AppearanceFocused { get; private set; }
        public bool AutoHeight { get; set; }
        public bool AutoWidth { get { return Owner != null && Owner.AutoSize; } set { if (Owner != null) Owner.AutoSize = value; } }
        public string Caption { get { return Owner == null ? null : Owner.Text; } set { if (Owner != null) Owner.Text = value; } }
        public CheckStyles CheckStyle { get; set; }
        public int RadioGroupIndex { get; set; }
        public event EventHandler EditValueChanged;
        internal void RaiseEditValueChanged(object sender) { if (EditValueChanged != null) EditValueChanged(sender, EventArgs.Empty); }
        public object CreateViewInfo() { return new CheckEditViewInfo(); }
        public object CreatePainter() { return new CheckEditPainter(); }
    }

    public class RepositoryItemProgressBar : RepositoryItem
    {
        internal RepositoryItemProgressBar(ProgressBar owner) { Owner = owner; Appearance = new AppearanceObject(); }
        private ProgressBar Bar { get { return (ProgressBar)Owner; } }
        public AppearanceObject Appearance { get; private set; }
        public int Minimum { get { return Bar.Minimum; } set { Bar.Minimum = value; } }
        public int Maximum { get { return Bar.Maximum; } set { Bar.Maximum = value; } }
        public int Step { get { return Bar.Step; } set { Bar.Step = value; } }
        /// <summary>
        /// The flag is stored and nothing reads it, so no percentage text appears on the bar. In
        /// DevExpress, setting it shows the progress as a percentage.
        /// </summary>
        public bool PercentView { get; set; }
    }
}

namespace DevExpress.XtraEditors
{
    public enum ImageLocation { Default, TopCenter, TopLeft, TopRight, MiddleCenter, MiddleLeft, MiddleRight, BottomCenter, BottomLeft, BottomRight }
    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }

    public class XtraForm : Form
    {
        public XtraForm() { Appearance = new AppearanceObject(this); }
        public AppearanceObject Appearance { get; private set; }
        public Image BackgroundImageStore { get { return BackgroundImage; } set { BackgroundImage = value; } }
        public ImageLayout BackgroundImageLayoutStore { get { return BackgroundImageLayout; } set { BackgroundImageLayout = value; } }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public PanelControl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            Appearance = new AppearanceObject(this);
            LookAndFeel = new UserLookAndFeel();
        }
        public AppearanceObject Appearance { get; private set; }
        public UserLookAndFeel LookAndFeel { get; private set; }
        public new BorderStyles BorderStyle { set { base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; } }
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A panel with its Text as a caption.</summary>
    public class GroupControl : PanelControl
    {
        public GroupControl() { Padding = new Padding(2, 20, 2, 2); ((Panel)this).BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle; }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.FillRectangle(SystemBrushes.Control, 0, 0, Width, 18);
            TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(4, 0, Width - 8, 18), ForeColor, TextFormatFlags.VerticalCenter);
        }
        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }
    }

    public class LabelControl : Label
    {
        public LabelControl() { Appearance = new AppearanceObject(this); AutoSize = true; }
        public AppearanceObject Appearance { get; private set; }
        /// <summary>
        /// The flag is stored but the text is drawn as plain label text, so any markup tags show up
        /// literally. DevExpress renders those tags as formatting when this is true.
        /// </summary>
        public bool AllowHtmlString { get; set; }
        public LabelAutoSizeMode AutoSizeMode { set { AutoSize = value != LabelAutoSizeMode.None; } }
        public new BorderStyles BorderStyle { set { base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; } }
    }

    public class SimpleButton : Button { }

    /// <summary>A check box; those with the same RadioGroupIndex in one parent act as radio buttons.</summary>
    public class CheckEdit : CheckBox
    {
        public CheckEdit() { AutoCheck = false; Properties = new RepositoryItemCheckEdit { Owner = this }; }
        public RepositoryItemCheckEdit Properties { get; private set; }
        public object MenuManager { get; set; }
        public object EditValue { get { return Checked; } set { Checked = value is bool && (bool)value; } }
        private bool InRadioGroup { get { return Properties.RadioGroupIndex >= 0; } }

        protected override void OnClick(EventArgs e)
        {
            Checked = InRadioGroup || !Checked;
            base.OnClick(e);
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            if (Checked && InRadioGroup && Parent != null)
                foreach (CheckEdit other in Parent.Controls.OfType<CheckEdit>())
                    if (other != this && other.Properties.RadioGroupIndex == Properties.RadioGroupIndex) other.Checked = false;
            base.OnCheckedChanged(e);
            Properties.RaiseEditValueChanged(this);
        }
    }

    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit() { Properties = new RepositoryItemComboBox(this); }
        public RepositoryItemComboBox Properties { get; private set; }
        public object EditValue { get { return Text; } set { Text = Convert.ToString(value); } }

        /// <summary>An index out of the items' range selects nothing.</summary>
        public new int SelectedIndex
        {
            get { return base.SelectedIndex; }
            set { base.SelectedIndex = value >= -1 && value < Items.Count ? value : -1; }
        }
        public string ToolTip { get; set; }
    }

    /// <summary>A text box with its editor buttons; a button click or its shortcut raises ButtonClick.</summary>
    public class ButtonEdit : UserControl
    {
        private readonly TextBox box = new TextBox { Dock = DockStyle.Fill };
        /// <summary>
        /// Unlike the DevExpress ButtonEdit, which draws one button for each visible entry in
        /// Properties.Buttons with its own kind, caption and image, this stub always shows a single
        /// "..." button, and clicking it reports only the first entry in Properties.Buttons. Other
        /// entries can be pressed only through their key shortcuts.
        /// </summary>
        private readonly Button button = new Button { Dock = DockStyle.Right, Width = 24, Text = "..." };

        public ButtonEdit()
        {
            Properties = new RepositoryItemButtonEdit { Owner = this };
            Controls.Add(box);
            Controls.Add(button);
            button.Click += (s, e) => PressButton(Properties.Buttons.FirstOrDefault());
            box.KeyDown += (s, e) =>
            {
                EditorButton pressed = Properties.Buttons.FirstOrDefault(b => b.Shortcut != null && b.Shortcut.Key == e.KeyData);
                if (pressed != null) { e.Handled = true; PressButton(pressed); }
            };
            box.TextChanged += (s, e) => OnTextChanged(e);
        }

        public RepositoryItemButtonEdit Properties { get; private set; }
        public event ButtonPressedEventHandler ButtonClick;
        public override string Text { get { return box.Text; } set { box.Text = value; } }
        public object EditValue { get { return Text; } set { Text = Convert.ToString(value); } }
        public void SelectAll() { box.SelectAll(); }

        private void PressButton(EditorButton editorButton)
        {
            if (ButtonClick != null) ButtonClick(this, new ButtonPressedEventArgs(editorButton));
        }
    }

    public class ProgressBarControl : ProgressBar
    {
        public ProgressBarControl() { Properties = new RepositoryItemProgressBar(this); }
        public RepositoryItemProgressBar Properties { get; private set; }
    }
}

namespace DevExpress.XtraTab
{
    public enum TabOrientation { Default, Horizontal, Vertical }

    public class TabPageChangedEventArgs : EventArgs
    {
        public TabPageChangedEventArgs(XtraTabPage prevPage, XtraTabPage page) { PrevPage = prevPage; Page = page; }
        public XtraTabPage PrevPage { get; private set; }
        public XtraTabPage Page { get; private set; }
    }

    public class TabPageChangingEventArgs : TabPageChangedEventArgs
    {
        public TabPageChangingEventArgs(XtraTabPage prevPage, XtraTabPage page) : base(prevPage, page) { }
        public bool Cancel { get; set; }
    }

    public delegate void TabPageChangedEventHandler(object sender, TabPageChangedEventArgs e);
    public delegate void TabPageChangingEventHandler(object sender, TabPageChangingEventArgs e);

    public class XtraTabPage : Panel
    {
        public XtraTabPage() { PageVisible = true; Dock = DockStyle.Fill; }
        public bool PageVisible { get; set; }
    }

    /// <summary>The pages in order; a page's TabIndex is its position.</summary>
    public class XtraTabPageCollection
    {
        private readonly XtraTabControl owner;
        internal readonly List<XtraTabPage> Pages = new List<XtraTabPage>();
        internal XtraTabPageCollection(XtraTabControl owner) { this.owner = owner; }
        public int Count { get { return Pages.Count; } }
        public XtraTabPage this[int index] { get { return Pages[index]; } }
        public void AddRange(XtraTabPage[] pages)
        {
            foreach (XtraTabPage page in pages)
            {
                Pages.Add(page);
                page.TabIndex = Pages.Count - 1;
                owner.AddPage(page);
            }
        }
    }

    /// <summary>Pages stacked in one place, the selected one in front, with an optional header of
    /// page titles; every page change goes through SelectedPageChanging, which can cancel it.</summary>
    public class XtraTabControl : Panel, ISupportInitialize
    {
        private readonly ToolStrip header = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, Visible = false };
        private XtraTabPage selected;

        public XtraTabControl() { TabPages = new XtraTabPageCollection(this); LookAndFeel = new UserLookAndFeel(); Controls.Add(header); }
        public XtraTabPageCollection TabPages { get; private set; }
        public UserLookAndFeel LookAndFeel { get; private set; }
        public new DevExpress.XtraEditors.Controls.BorderStyles BorderStyle { get; set; }
        public DevExpress.XtraEditors.Controls.BorderStyles BorderStylePage { get; set; }
        public TabOrientation HeaderOrientation { get; set; }
        public DefaultBoolean MultiLine { get; set; }
        /// <summary>
        /// The tool strip starts hidden, so a page header shows only after this property is set to
        /// something other than False. DevExpress shows the headers by default. The getter also
        /// never returns Default here, unlike DevExpress, which returns the value that was set.
        /// </summary>
        public DefaultBoolean ShowTabHeader { get { return header.Visible ? DefaultBoolean.True : DefaultBoolean.False; } set { header.Visible = value != DefaultBoolean.False; } }
        public event TabPageChangingEventHandler SelectedPageChanging;
        public event TabPageChangedEventHandler SelectedPageChanged;

        internal void AddPage(XtraTabPage page)
        {
            Controls.Add(page);
            var button = new ToolStripButton(page.Text) { Name = page.Name };
            button.Click += (s, e) => SelectedTabPage = page;
            header.Items.Add(button);
            ShowSelected();
        }

        public XtraTabPage SelectedTabPage
        {
            get { return selected; }
            set
            {
                if (value == selected) return;
                bool inPlace = value != null && selected != null && TabPages.Pages.Contains(value);
                if (inPlace)
                {
                    var e = new TabPageChangingEventArgs(selected, value);
                    if (SelectedPageChanging != null) SelectedPageChanging(this, e);
                    if (e.Cancel) return;
                }
                XtraTabPage prev = selected;
                selected = value;
                ShowSelected();
                if (inPlace && SelectedPageChanged != null) SelectedPageChanged(this, new TabPageChangedEventArgs(prev, value));
            }
        }

        private void ShowSelected()
        {
            if (selected == null || !TabPages.Pages.Contains(selected)) return;
            selected.BringToFront();
            header.SendToBack();
            foreach (ToolStripButton button in header.Items) button.Checked = button.Name == selected.Name;
        }

        public void BeginInit() { }
        public void EndInit() { ShowSelected(); }
    }
}

namespace DevExpress.XtraTreeList.Data
{
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
}

namespace DevExpress.XtraTreeList.ViewInfo
{
    public class ColumnInfo
    {
        public Rectangle Bounds { get; internal set; }
        public Rectangle CaptionRect { get; set; }
        internal string Caption;
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListOptionsColumn
    {
        public bool AllowFocus { get; set; }
        public bool AllowMove { get; set; }
        public bool AllowSize { get; set; }
        public bool AllowSort { get; set; }
        public bool FixedWidth { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class TreeListColumn
    {
        public TreeListColumn() { OptionsColumn = new TreeListOptionsColumn(); Width = 75; }
        public bool AllowIncrementalSearch { get; set; }
        public string Caption { get; set; }
        public RepositoryItem ColumnEdit { get; set; }
        public string FieldName { get; set; }
        public int MinWidth { get; set; }
        public string Name { get; set; }
        public DevExpress.XtraTreeList.Data.UnboundColumnType UnboundType { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; }
        public int Width { get; set; }
        public TreeListOptionsColumn OptionsColumn { get; private set; }
        internal int Index;
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode
    {
        private readonly DataGridViewRow row;
        internal TreeListNode(DataGridViewRow row) { this.row = row; }
        internal DataGridViewRow Row { get { return row; } }
        public int Id { get { return row.Index; } }
        public bool Selected { get { return row.Selected; } set { row.Selected = value; } }
        public object GetValue(TreeListColumn column) { return row.Cells[column.Index].Value; }
        public void SetValue(TreeListColumn column, object value) { row.Cells[column.Index].Value = value; }
    }

    public class TreeListNodes : IEnumerable
    {
        private readonly DataGridView grid;
        internal TreeListNodes(DataGridView grid) { this.grid = grid; }
        public int Count { get { return grid.Rows.Count; } }
        /// <summary>
        /// Each read wraps the grid row in a new node object, so reading the same index twice gives
        /// two different nodes. In DevExpress, a node is one lasting object, so the two reads would
        /// give the same instance.
        /// </summary>
        public TreeListNode this[int index] { get { return new TreeListNode(grid.Rows[index]); } }
        public TreeListNode FirstNode { get { return Count == 0 ? null : this[0]; } }
        public void Clear() { grid.Rows.Clear(); }
        public IEnumerator GetEnumerator() { return grid.Rows.Cast<DataGridViewRow>().Select(r => new TreeListNode(r)).GetEnumerator(); }
    }
}

namespace DevExpress.XtraTreeList
{
    public enum HitInfoType { None, Cell, Column, Empty }
    public enum ShowButtonModeEnum { Default, ShowAlways, ShowForFocusedRow, ShowOnlyInEditor }

    public class TreeListOptions
    {
        public bool PopulateServiceColumns { get; set; }
        public bool EnableColumnMenu { get; set; }
        public bool EnableFooterMenu { get; set; }
        public bool EnableAppearanceFocusedCell { get; set; }
        public bool EnableAppearanceEvenRow { get; set; }
        public bool ShowButtons { get; set; }
        public bool ShowFocusedFrame { get; set; }
        public bool ShowIndentAsRowStyle { get; set; }
        public bool ShowIndicator { get; set; }
        public bool ShowRoot { get; set; }
    }

    public class TreeListAppearance
    {
        public TreeListAppearance()
        {
            FocusedCell = new AppearanceObject(); FocusedRow = new AppearanceObject(); HideSelectionRow = new AppearanceObject();
            SelectedRow = new AppearanceObject(); Row = new AppearanceObject();
        }
        public AppearanceObject FocusedCell { get; private set; }
        public AppearanceObject FocusedRow { get; private set; }
        public AppearanceObject HideSelectionRow { get; private set; }
        public AppearanceObject SelectedRow { get; private set; }
        public AppearanceObject Row { get; private set; }
    }

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(TreeListColumn column, TreeListNode node, object value) { Column = column; Node = node; Value = value; }
        public TreeListColumn Column { get; private set; }
        public TreeListNode Node { get; private set; }
        public object Value { get; private set; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    /// <summary>Draws a column header: its background, then its caption in CaptionRect.</summary>
    public class ColumnHeaderPainter
    {
        private readonly DataGridViewCellPaintingEventArgs args;
        internal ColumnHeaderPainter(DataGridViewCellPaintingEventArgs args) { this.args = args; }
        public void DrawObject(ColumnInfo info)
        {
            args.PaintBackground(args.ClipBounds, false);
            TextRenderer.DrawText(args.Graphics, info.Caption, args.CellStyle.Font, info.CaptionRect, args.CellStyle.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }

    public class CustomDrawColumnHeaderEventArgs : EventArgs
    {
        internal CustomDrawColumnHeaderEventArgs(Graphics graphics, Rectangle bounds, TreeListColumn column, ColumnInfo info, ColumnHeaderPainter painter)
        {
            Graphics = graphics; Bounds = bounds; Column = column; ObjectArgs = info; Painter = painter;
        }
        public Graphics Graphics { get; private set; }
        public Rectangle Bounds { get; private set; }
        public TreeListColumn Column { get; private set; }
        public object ObjectArgs { get; private set; }
        public ColumnHeaderPainter Painter { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void CustomDrawColumnHeaderEventHandler(object sender, CustomDrawColumnHeaderEventArgs e);

    public class TreeListHitInfo
    {
        internal TreeListHitInfo(HitInfoType type, TreeListColumn column, TreeListNode node) { HitInfoType = type; Column = column; Node = node; }
        public HitInfoType HitInfoType { get; private set; }
        public TreeListColumn Column { get; private set; }
        public TreeListNode Node { get; private set; }
    }

    public class TreeListCellToolTipInfo
    {
        public TreeListCellToolTipInfo(TreeListNode node, TreeListColumn column, object obj) { Node = node; Column = column; }
        public TreeListNode Node { get; private set; }
        public TreeListColumn Column { get; private set; }
    }

    public class TreeListColumnCollection : List<TreeListColumn> { }

    public class RepositoryItemCollection : List<RepositoryItem>
    {
        /// <summary>
        /// Only the name "CheckEdit" is accepted, and any other name throws ArgumentException.
        /// DevExpress creates a repository item for any registered editor name.
        /// </summary>
        public RepositoryItem Add(string editorName)
        {
            if (editorName != "CheckEdit") throw new ArgumentException("Unknown editor: " + editorName);
            var item = new RepositoryItemCheckEdit();
            Add(item);
            return item;
        }
    }

    public class TreeListViewInfo
    {
        private readonly TreeList tree;
        internal TreeListViewInfo(TreeList tree) { this.tree = tree; }
        public TreeListViewInfo ColumnsInfo { get { return this; } }
        public ColumnInfo this[TreeListColumn column]
        {
            get
            {
                Rectangle bounds = tree.GetCellDisplayRectangle(column.Index, -1, false);
                return new ColumnInfo { Bounds = bounds, CaptionRect = new Rectangle(bounds.X + 2, bounds.Y, Math.Max(0, bounds.Width - 4), bounds.Height), Caption = column.Caption };
            }
        }
    }

    /// <summary>An unbound list over a grid; a check column is toggled by a click and raises CellValueChanging.</summary>
    public class TreeList : DataGridView, ISupportInitialize
    {
        public TreeList()
        {
            Columns = new TreeListColumnCollection();
            Nodes = new TreeListNodes(this);
            RepositoryItems = new RepositoryItemCollection();
            Appearance = new TreeListAppearance();
            OptionsBehavior = new TreeListOptions(); OptionsMenu = new TreeListOptions(); OptionsSelection = new TreeListOptions(); OptionsView = new TreeListOptions();
            ViewInfo = new TreeListViewInfo(this);
            AllowUserToAddRows = AllowUserToDeleteRows = AllowUserToResizeRows = RowHeadersVisible = MultiSelect = false;
            ReadOnly = true;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            BackgroundColor = Color.White;
        }

        public new TreeListColumnCollection Columns { get; private set; }
        public TreeListNodes Nodes { get; private set; }
        public RepositoryItemCollection RepositoryItems { get; private set; }
        public TreeListAppearance Appearance { get; private set; }
        public TreeListOptions OptionsBehavior { get; private set; }
        public TreeListOptions OptionsMenu { get; private set; }
        public TreeListOptions OptionsSelection { get; private set; }
        public TreeListOptions OptionsView { get; private set; }
        public TreeListViewInfo ViewInfo { get; private set; }
        public ShowButtonModeEnum ShowButtonMode { get; set; }
        public new DevExpress.XtraEditors.Controls.BorderStyles BorderStyle { set { base.BorderStyle = value == DevExpress.XtraEditors.Controls.BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; } }
        public ToolTipController ToolTipController { set { value.Attach(this); } }
        public event CellValueChangedEventHandler CellValueChanging;
        public event CustomDrawColumnHeaderEventHandler CustomDrawColumnHeader;

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { BuildColumns(); }

        private void BuildColumns()
        {
            // Grid columns are built once, at EndInit or at the first AppendNode. Columns added to
            // Columns after that never reach the grid, unlike DevExpress, which keeps its grid in
            // step with the column collection.
            if (base.Columns.Count > 0) return;
            foreach (TreeListColumn column in Columns.OrderBy(c => c.VisibleIndex))
            {
                DataGridViewColumn gridColumn = column.ColumnEdit is RepositoryItemCheckEdit ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
                gridColumn.HeaderText = column.Caption;
                gridColumn.Name = column.Name;
                gridColumn.Width = Math.Max(column.Width, column.MinWidth);
                gridColumn.Visible = column.Visible;
                gridColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
                column.Index = base.Columns.Add(gridColumn);
            }
        }

        private TreeListColumn ColumnAt(int index) { return Columns.FirstOrDefault(c => c.Index == index && index >= 0); }

        /// <summary>
        /// parentNodeId is ignored, so every node becomes a top-level row of a flat list.
        /// DevExpress nests the new node under the node with that id.
        /// </summary>
        public TreeListNode AppendNode(object nodeData, int parentNodeId)
        {
            BuildColumns();
            return new TreeListNode(Rows[Rows.Add((object[])nodeData)]);
        }

        public void BeginUnboundLoad() { SuspendLayout(); }
        public void EndUnboundLoad() { ResumeLayout(); Invalidate(); }
        public void PostEditor() { EndEdit(); }

        public TreeListNode FocusedNode
        {
            get { return CurrentRow == null ? null : new TreeListNode(CurrentRow); }
            set { CurrentCell = value == null ? null : value.Row.Cells[0]; }
        }

        public TreeListHitInfo CalcHitInfo(Point point)
        {
            HitTestInfo hit = HitTest(point.X, point.Y);
            if (hit.Type == DataGridViewHitTestType.ColumnHeader) return new TreeListHitInfo(HitInfoType.Column, ColumnAt(hit.ColumnIndex), null);
            if (hit.Type == DataGridViewHitTestType.Cell) return new TreeListHitInfo(HitInfoType.Cell, ColumnAt(hit.ColumnIndex), Nodes[hit.RowIndex]);
            return new TreeListHitInfo(HitInfoType.None, null, null);
        }

        private void Toggle(int rowIndex, TreeListColumn column)
        {
            var node = new TreeListNode(Rows[rowIndex]);
            bool value = !(bool)node.GetValue(column);
            if (CellValueChanging != null) CellValueChanging(this, new CellValueChangedEventArgs(column, node, value));
            node.SetValue(column, value);
            ((RepositoryItemCheckEdit)column.ColumnEdit).RaiseEditValueChanged(this);
        }

        protected override void OnCellMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnCellMouseClick(e);
            TreeListColumn column = ColumnAt(e.ColumnIndex);
            if (e.RowIndex >= 0 && column != null && column.ColumnEdit is RepositoryItemCheckEdit) Toggle(e.RowIndex, column);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            TreeListColumn column = Columns.FirstOrDefault(c => c.ColumnEdit is RepositoryItemCheckEdit);
            if (e.KeyCode == Keys.Space && CurrentRow != null && column != null) { Toggle(CurrentRow.Index, column); e.Handled = true; }
            base.OnKeyDown(e);
        }

        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            base.OnCellPainting(e);
            TreeListColumn column = ColumnAt(e.ColumnIndex);
            if (e.RowIndex != -1 || column == null || CustomDrawColumnHeader == null) return;
            var args = new CustomDrawColumnHeaderEventArgs(e.Graphics, e.CellBounds, column, ViewInfo.ColumnsInfo[column], new ColumnHeaderPainter(e));
            CustomDrawColumnHeader(this, args);
            e.Handled = args.Handled;
        }
    }
}

namespace DevExpress.XtraBars
{
    public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; private set; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarItem : Component
    {
        internal readonly ToolStripButton Button = new ToolStripButton { DisplayStyle = ToolStripItemDisplayStyle.ImageAndText };
        public int Id { get; set; }
        public string Name { get { return Button.Name; } set { Button.Name = value; } }
    }

    public class BarButtonItem : BarItem
    {
        public BarButtonItem() { Button.Click += (s, e) => { if (ItemClick != null) ItemClick(this, new ItemClickEventArgs(this)); }; }
        public string Caption { get { return Button.Text; } set { Button.Text = value; } }
        public Image Glyph { get { return Button.Image; } set { Button.Image = value; } }
        public string Hint { get { return Button.ToolTipText; } set { Button.ToolTipText = value; } }
        public BarItemVisibility Visibility { set { Button.Visible = value != BarItemVisibility.Never; } }
        public event ItemClickEventHandler ItemClick;
    }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) { Item = item; }
        public BarItem Item { get; private set; }
    }

    public class BarOptions
    {
        public bool AllowQuickCustomization { get; set; }
        public bool DisableClose { get; set; }
        public bool DisableCustomization { get; set; }
        public bool DrawDragBorder { get; set; }
        public bool MultiLine { get; set; }
        public bool UseWholeRow { get; set; }
    }

    public class LinkPersistInfoCollection
    {
        private readonly ToolStrip strip;
        internal LinkPersistInfoCollection(ToolStrip strip) { this.strip = strip; }
        public void AddRange(LinkPersistInfo[] links) { foreach (LinkPersistInfo link in links) strip.Items.Add(link.Item.Button); }
    }

    /// <summary>A toolbar shown as a tool strip in its dock control.</summary>
    public class Bar
    {
        private readonly ToolStrip strip = new ToolStrip { Dock = System.Windows.Forms.DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden };
        public Bar() { LinksPersistInfo = new LinkPersistInfoCollection(strip); OptionsBar = new BarOptions(); }
        public string BarName { get { return strip.Name; } set { strip.Name = value; } }
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        /// <summary>
        /// The dock style, row and column are only stored. The bar appears only when a
        /// StandaloneBarDockControl is assigned, whereas DevExpress docks the bar at the given form
        /// edge.
        /// </summary>
        public BarDockStyle DockStyle { get; set; }
        public Point FloatLocation { get; set; }
        public string Text { get { return strip.Text; } set { strip.Text = value; } }
        public BarOptions OptionsBar { get; private set; }
        public LinkPersistInfoCollection LinksPersistInfo { get; private set; }
        public bool Visible { get { return strip.Visible; } set { strip.Visible = value; } }
        /// <summary>
        /// This setter can only be written here, and it just puts the tool strip inside the given
        /// dock control. Assigning null throws, because null has no Controls collection to add to.
        /// </summary>
        public StandaloneBarDockControl StandaloneBarDockControl { set { value.Controls.Add(strip); } }
    }

    public class BarDockControl : Panel
    {
        public BarDockControl() { SetStyle(ControlStyles.SupportsTransparentBackColor, true); Appearance = new AppearanceObject(this); }
        public AppearanceObject Appearance { get; private set; }
    }

    public class StandaloneBarDockControl : BarDockControl { }

    public class BarManager : Component, ISupportInitialize
    {
        public BarManager(IContainer container) { container.Add(this); Bars = new List<Bar>(); DockControls = new List<BarDockControl>(); Items = new List<BarItem>(); }
        public bool AllowCustomization { get; set; }
        public bool AllowMoveBarOnToolbar { get; set; }
        public bool AllowQuickCustomization { get; set; }
        public Control Form { get; set; }
        public int MaxItemId { get; set; }
        public List<Bar> Bars { get; private set; }
        public List<BarDockControl> DockControls { get; private set; }
        public List<BarItem> Items { get; private set; }
        public void BeginInit() { }
        public void EndInit() { }
    }
}
