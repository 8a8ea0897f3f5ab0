// Stand-in for DevExpress.Utils (commercial, not served): appearance objects and the enums the
// point UI sets, applied to plain WinForms controls; SvgImage renders through the Svg package.
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    /// <summary>
    /// Text of DevExpress HTML formatting without its tags
    /// </summary>
    internal static class Html
    {
        internal static string Strip(string text) => Regex.Replace(text, "<[^>]*>", "");
    }

    public enum GroupStyle { Default, Card, Light, Title }

    public enum DefaultBoolean { True, False, Default }

    public enum Trimming { Default, None, Character, Word, EllipsisCharacter, EllipsisWord, EllipsisPath }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseTextOptions { get; set; }
    }

    public class TextOptions
    {
        public Trimming Trimming { get; set; }
    }

    /// <summary>
    /// Colours and font deltas, applied to the owner control as they are set
    /// </summary>
    public class AppearanceObject
    {
        readonly Control _owner;
        int _sizeDelta;
        FontStyle _styleDelta;

        public AppearanceObject(Control owner)
        {
            _owner = owner;
        }

        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();

        public Color BackColor
        {
            get => _owner?.BackColor ?? Color.Empty;
            set { if (_owner != null) _owner.BackColor = value; }
        }

        /// <summary>
        /// Second colour of a gradient: plain WinForms paints the first one only
        /// </summary>
        public Color BackColor2 { get; set; }

        public Color ForeColor
        {
            get => _owner?.ForeColor ?? Color.Empty;
            set { if (_owner != null) _owner.ForeColor = value; }
        }

        public int FontSizeDelta
        {
            get => _sizeDelta;
            set { _sizeDelta = value; ApplyFont(); }
        }

        public FontStyle FontStyleDelta
        {
            get => _styleDelta;
            set { _styleDelta = value; ApplyFont(); }
        }

        void ApplyFont()
        {
            if (_owner == null) return;
            var baseFont = Control.DefaultFont;
            _owner.Font = new Font(baseFont.FontFamily, baseFont.Size + _sizeDelta, baseFont.Style | _styleDelta);
        }
    }
}

namespace DevExpress.Utils.Svg
{
    /// <summary>
    /// An SVG image, parsed and rendered by the Svg package
    /// </summary>
    public class SvgImage
    {
        readonly global::Svg.SvgDocument _document;

        SvgImage(global::Svg.SvgDocument document)
        {
            _document = document;
        }

        public static SvgImage FromStream(Stream stream) => new SvgImage(global::Svg.SvgDocument.Open<global::Svg.SvgDocument>(stream));

        public Size Size => Size.Round(_document.GetDimensions());

        /// <summary>
        /// Draws the image to a bitmap of its own size
        /// </summary>
        public Image Render(object palette) => _document.Draw();

        /// <summary>
        /// Draws the image to a bitmap of the given size
        /// </summary>
        internal Image Render(Size size) => size.Width > 0 && size.Height > 0 ? _document.Draw(size.Width, size.Height) : _document.Draw();
    }
}
