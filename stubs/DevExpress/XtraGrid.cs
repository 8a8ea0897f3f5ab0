// Stand-in for DevExpress.XtraGrid.Views.Base (commercial, not served): the cell drawing arguments
// that the point UI's list items take.
using System.Drawing;

namespace DevExpress.XtraGrid.Views.Base
{
    public class ScaleDPI
    {
        public SizeF ScaleFactor { get; set; } = new SizeF(1, 1);
    }

    public class GraphicsCache
    {
        public ScaleDPI ScaleDPI { get; } = new ScaleDPI();
    }

    public class RowCellCustomDrawEventArgs
    {
        public RowCellCustomDrawEventArgs(Graphics graphics, Rectangle bounds)
        {
            Graphics = graphics;
            Bounds = bounds;
        }

        public Graphics Graphics { get; }
        public Rectangle Bounds { get; }
        public GraphicsCache Cache { get; } = new GraphicsCache();
    }
}
