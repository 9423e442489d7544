// Stand-in for LANNOLOR.Generic.MikeZero.MzChart (the maker's MIKE Zero chart library, not to be had): a chart
// holding rotated grid layers, which MzChartThinkgeoOverlay draws on the map.
using System;
using System.Collections.Generic;
using System.Threading;

namespace LANNOLOR.Generic.MikeZero.MzChart
{
    public enum EnumShadingType
    {
        TSM_USER
    }

    public enum EnumIsolineType
    {
        TSMI_NONE
    }

    public enum MzPlotType
    {
        MzPT_SPATIAL_GRID
    }

    /// <summary>A bounding box in map coordinates.</summary>
    public class MzChartExtent
    {
        internal MzChartExtent(double x0, double y0, double x1, double y1)
        {
            this.X0 = x0;
            this.Y0 = y0;
            this.X1 = x1;
            this.Y1 = y1;
        }

        public double X0 { get; }

        public double Y0 { get; }

        public double X1 { get; }

        public double Y1 { get; }
    }

    /// <summary>
    /// A grid of nx by ny cells of dx by dy, its lower-left corner at (x0, y0), turned by rotation
    /// degrees counterclockwise about that corner. Cell (i, j) holds values[i + j * nx], j = 0 being
    /// the bottom row; cells equal to the delete value are undefined.
    /// </summary>
    public class OrthoRotatedGridLayer
    {
        private static int _lastId;

        public OrthoRotatedGridLayer(int nx, int ny, double dx, double dy, double rotation, double x0, double y0, float[] values, float delVal)
        {
            this.ID = Interlocked.Increment(ref _lastId);
            this.Nx = nx;
            this.Ny = ny;
            this.Dx = dx;
            this.Dy = dy;
            this.Rotation = rotation;
            this.X0 = x0;
            this.Y0 = y0;
            this.Values = values;
            this.DelVal = delVal;

            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (var corner in new[] { new[] { 0.0, 0.0 }, new[] { nx * dx, 0.0 }, new[] { 0.0, ny * dy }, new[] { nx * dx, ny * dy } })
            {
                double x, y;
                this.GridToMap(corner[0], corner[1], out x, out y);
                minX = Math.Min(minX, x);
                maxX = Math.Max(maxX, x);
                minY = Math.Min(minY, y);
                maxY = Math.Max(maxY, y);
            }

            this.Extent = new MzChartExtent(minX, minY, maxX, maxY);
        }

        /// <summary>Identifies the layer in its chart.</summary>
        public int ID { get; }

        /// <summary>The bounding box of the rotated grid in map coordinates.</summary>
        public MzChartExtent Extent { get; }

        /// <summary>Accepted as set; the stand-in always shades in grey.</summary>
        public EnumShadingType ShadingType { get; set; }

        /// <summary>Accepted as set; the stand-in draws no isolines.</summary>
        public EnumIsolineType IsolineType { get; set; }

        internal int Nx { get; }

        internal int Ny { get; }

        internal double Dx { get; }

        internal double Dy { get; }

        internal double Rotation { get; }

        internal double X0 { get; }

        internal double Y0 { get; }

        internal float[] Values { get; }

        internal float DelVal { get; }

        /// <summary>A point given in grid distances from the lower-left corner, into map coordinates.</summary>
        internal void GridToMap(double u, double v, out double x, out double y)
        {
            double r = this.Rotation * Math.PI / 180.0;
            x = this.X0 + u * Math.Cos(r) - v * Math.Sin(r);
            y = this.Y0 + u * Math.Sin(r) + v * Math.Cos(r);
        }
    }

    /// <summary>Holds the layers an overlay draws.</summary>
    public class MzChartWrapper
    {
        private readonly List<OrthoRotatedGridLayer> _layers = new List<OrthoRotatedGridLayer>();

        public MzChartWrapper()
        {
        }

        public void AddLayer(OrthoRotatedGridLayer layer)
        {
            this._layers.Add(layer);
        }

        /// <summary>
        /// The stand-in draws through MzChartThinkgeoOverlay only, so there is no window to create;
        /// the arguments (parent window, plot type, position and size, titles, flags) are accepted as
        /// the callers pass them.
        /// </summary>
        public void Create(IntPtr parent, MzPlotType plotType, double x, double y, double width, double height,
                           string title, string subTitle, bool flag1, bool flag2)
        {
        }

        /// <summary>The layer with the ID, or null.</summary>
        internal OrthoRotatedGridLayer GetLayer(int id)
        {
            return this._layers.Find(layer => layer.ID == id);
        }
    }
}
