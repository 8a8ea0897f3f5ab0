// Stand-in for DevExpress.XtraEditors (commercial, not served): thin subclasses of the WinForms
// controls with the members the point UI calls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Svg;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }

    public enum PaintStyles { Default, Light }

    public enum CameraMenuItemVisibility { Auto, Always, Never }

    public enum PictureSizeMode { Clip, Stretch, Zoom, StretchHorizontal, StretchVertical, Squeeze }
}

namespace DevExpress.XtraEditors
{
    public enum FormBorderEffect { Default, None, Shadow, Glow }

    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }

    public enum ImageAlignToText { None, LeftTop, LeftCenter, LeftBottom, RightTop, RightCenter, RightBottom, TopLeft, TopCenter, TopRight, BottomLeft, BottomCenter, BottomRight }

    public enum SvgImageSizeMode { Clip, Stretch, Zoom, Squeeze }

    public static class WindowsFormsSettings
    {
        public static Font DefaultFont { get; set; } = Control.DefaultFont;
    }

    public class XtraForm : Form
    {
        public XtraForm() { Appearance = new AppearanceObject(this); }
        public AppearanceObject Appearance { get; }
        public FormBorderEffect FormBorderEffect { get; set; }
    }

    public class XtraUserControl : UserControl
    {
        public XtraUserControl() { Appearance = new AppearanceObject(this); }
        public AppearanceObject Appearance { get; }
    }

    public class XtraScrollableControl : Panel
    {
        public XtraScrollableControl() { Appearance = new AppearanceObject(this); AutoScroll = true; }
        public AppearanceObject Appearance { get; }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public new BorderStyles BorderStyle
        {
            // Every style except NoBorder becomes FixedSingle here and reads back as Default,
            // unlike DevExpress, which draws each BorderStyles value in its own way.
            get => base.BorderStyle == System.Windows.Forms.BorderStyle.None ? BorderStyles.NoBorder : BorderStyles.Default;
            set => base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
        }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class GroupControl : GroupBox, ISupportInitialize
    {
        public GroupControl()
        {
            Appearance = new AppearanceObject(this);
            // The caption appearance has no owner control, so settings on it have no effect here,
            // unlike DevExpress, which applies them to the group's caption.
            AppearanceCaption = new AppearanceObject(null);
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }
        public AppearanceObject Appearance { get; }
        public AppearanceObject AppearanceCaption { get; }
        public bool AllowHtmlText { get; set; }
        public GroupStyle GroupStyle { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>
    /// A label; with AllowHtmlString its text is shown without the markup tags
    /// </summary>
    public class LabelControl : Label
    {
        LabelAutoSizeMode _autoSizeMode;

        public LabelControl()
        {
            Appearance = new AppearanceObject(this);
            AutoSize = true;
        }

        public AppearanceObject Appearance { get; }
        public bool AllowHtmlString { get; set; }

        public LabelAutoSizeMode AutoSizeMode
        {
            get => _autoSizeMode;
            // Vertical is treated like Horizontal here and grows the label's width, while in
            // DevExpress Vertical wraps the text and grows the height.
            set { _autoSizeMode = value; AutoSize = value != LabelAutoSizeMode.None; }
        }

        public override string Text
        {
            get => base.Text;
            // Tags are removed here instead of rendered, so bold, colour and other HTML formatting
            // show as plain text, unlike DevExpress, which draws that formatting.
            set => base.Text = AllowHtmlString && value != null ? Html.Strip(value) : value;
        }
    }

    public class HyperlinkLabelControl : LabelControl
    {
        public HyperlinkLabelControl()
        {
            ForeColor = Color.RoyalBlue;
            Cursor = Cursors.Hand;
        }
        public LinkBehavior LinkBehavior { get; set; }
    }

    public class SimpleButtonImageOptions
    {
        readonly SimpleButton _owner;
        SvgImage _svg;
        Size _size;

        internal SimpleButtonImageOptions(SimpleButton owner) { _owner = owner; }

        public SvgImage SvgImage { get => _svg; set { _svg = value; Apply(); } }
        public Size SvgImageSize { get => _size; set { _size = value; Apply(); } }
        public ImageAlignToText ImageToTextAlignment { get; set; }

        void Apply() => _owner.Image = _svg?.Render(_size);
    }

    public class SimpleButton : Button
    {
        public SimpleButton() { ImageOptions = new SimpleButtonImageOptions(this); }
        public SimpleButtonImageOptions ImageOptions { get; }
        public PaintStyles PaintStyle { get; set; }
        public BorderStyles ButtonStyle
        {
            get => FlatStyle == FlatStyle.Flat ? BorderStyles.NoBorder : BorderStyles.Default;
            // Only NoBorder changes the button here, and setting another value afterwards leaves
            // it flat and borderless, unlike DevExpress, where the button's look follows the value
            // set.
            set { if (value == BorderStyles.NoBorder) { FlatStyle = FlatStyle.Flat; FlatAppearance.BorderSize = 0; } }
        }
        public DefaultBoolean ShowFocusRectangle { get; set; }
        public string ToolTip { get; set; }
    }

    public class RepositoryItemPictureEdit : ISupportInitialize
    {
        readonly PictureEdit _owner;
        internal RepositoryItemPictureEdit(PictureEdit owner) { _owner = owner; Appearance = new AppearanceObject(owner); }
        public AppearanceObject Appearance { get; }
        public bool AllowFocused { get; set; }
        public bool ShowMenu { get; set; }
        public BorderStyles BorderStyle { get; set; }
        public CameraMenuItemVisibility ShowCameraMenuItem { get; set; }
        public ContextMenuStrip ContextMenuStrip { get => _owner.ContextMenuStrip; set => _owner.ContextMenuStrip = value; }
        public PictureSizeMode SizeMode
        {
            get => _owner.SizeMode == PictureBoxSizeMode.Zoom ? PictureSizeMode.Zoom : PictureSizeMode.Clip;
            set => _owner.SizeMode = value == PictureSizeMode.Clip ? PictureBoxSizeMode.Normal : value == PictureSizeMode.Stretch ? PictureBoxSizeMode.StretchImage : PictureBoxSizeMode.Zoom;
        }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class PictureEdit : PictureBox
    {
        SvgImage _svg;

        public PictureEdit() { Properties = new RepositoryItemPictureEdit(this); }
        public RepositoryItemPictureEdit Properties { get; }
        public object MenuManager { get; set; }
        public string ToolTip { get; set; }
        public object EditValue { get => Image; set => Image = value as Image; }
        /// <summary>
        /// The SVG is rendered once, at the control's size when it is assigned, and is not redrawn
        /// on resize, while the DevExpress PictureEdit rescales it to the control.
        /// </summary>
        public SvgImage SvgImage { get => _svg; set { _svg = value; Image = value?.Render(Size); } }
    }

    public class RepositoryItemProgressBar : ISupportInitialize
    {
        readonly ProgressBar _owner;
        internal RepositoryItemProgressBar(ProgressBar owner) { _owner = owner; }
        public int Maximum { get => _owner.Maximum; set => _owner.Maximum = value; }
        public int Minimum { get => _owner.Minimum; set => _owner.Minimum = value; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class ProgressBarControl : ProgressBar
    {
        public ProgressBarControl() { Properties = new RepositoryItemProgressBar(this); }
        public RepositoryItemProgressBar Properties { get; }
        public int Position { get => Value; set => Value = value; }
    }

    public class MarqueeProgressBarControl : ProgressBar
    {
        public MarqueeProgressBarControl() { Properties = new RepositoryItemProgressBar(this); Style = ProgressBarStyle.Marquee; }
        public RepositoryItemProgressBar Properties { get; }
        public object EditValue { get; set; }
        public object MenuManager { get; set; }
    }

    public class SvgImageBox : PictureBox
    {
        SvgImage _svg;

        public new SvgImageSizeMode SizeMode
        {
            get => base.SizeMode == PictureBoxSizeMode.Zoom ? SvgImageSizeMode.Zoom : SvgImageSizeMode.Clip;
            set => base.SizeMode = value == SvgImageSizeMode.Clip ? PictureBoxSizeMode.Normal : value == SvgImageSizeMode.Stretch ? PictureBoxSizeMode.StretchImage : PictureBoxSizeMode.Zoom;
        }

        public SvgImage SvgImage { get => _svg; set { _svg = value; Image = value?.Render(Size); } }
    }
}
