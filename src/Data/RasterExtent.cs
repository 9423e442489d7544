using LANNOLOR.Solutions.GISManager.Common;

namespace LANNOLOR.MHydro.CatchmentDelineation.Data
{
    /// <summary>
    /// The four corners of a raster in map coordinates (rotated with the raster).
    /// </summary>
    public class RasterExtent
    {
        internal RasterExtent(Point upperLeft, Point upperRight, Point lowerRight, Point lowerLeft)
        {
            this.UpperLeftPoint = upperLeft;
            this.UpperRightPoint = upperRight;
            this.LowerRightPoint = lowerRight;
            this.LowerLeftPoint = lowerLeft;
        }

        public Point UpperLeftPoint { get; }

        public Point UpperRightPoint { get; }

        public Point LowerRightPoint { get; }

        public Point LowerLeftPoint { get; }
    }
}
