/*
 * Contract for a list entry that supplies text, an SVG image, version, path, install state and
 * group, and can custom-draw its grid cell through Draw.
 */
using DevExpress.Utils.Svg;
using DevExpress.XtraGrid.Views.Base;

namespace lordetra.point.ui.controls
{
    /// <summary>
    /// Элемент списка с описанием
    /// </summary>
    public interface IDetailedItem
    {
        string Title { get; }
        string Description { get; }
        SvgImage Image { get; }
        string Version { get; }
        string Path { get; }
        bool Installed { get; }
        string Group { get; }
        bool Draw(RowCellCustomDrawEventArgs e);
    }
}
