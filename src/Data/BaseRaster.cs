using System;
using LANNOLOR.Solutions.GISManager.Common;

namespace LANNOLOR.MHydro.CatchmentDelineation.Data
{
    /// <summary>
    /// The grid every delineation raster shares: origin at the lower-left corner in map
    /// coordinates, nx columns of width dx, ny rows of height dy, and Rotation in degrees,
    /// counterclockwise from the map x axis to the grid x axis. Cell (i, j) is index i + j * nx,
    /// with j = 0 the bottom row.
    /// </summary>
    public class BaseRaster
    {
        protected BaseRaster(Point origin, int nx, int ny, double dx, double dy, double rotation)
        {
            this.LowerLeftCorner = origin;
            this.nx = nx;
            this.ny = ny;
            this.dx = dx;
            this.dy = dy;
            this.Rotation = rotation;
        }

        /// <summary>Creates a raster on the same grid as <paramref name="grid"/>.</summary>
        protected BaseRaster(BaseRaster grid)
            : this(grid.LowerLeftCorner, grid.nx, grid.ny, grid.dx, grid.dy, grid.Rotation)
        {
        }

        public int nx { get; }

        public int ny { get; }

        public double dx { get; }

        public double dy { get; }

        /// <summary>Degrees, counterclockwise.</summary>
        public double Rotation { get; }

        public Point LowerLeftCorner { get; }

        /// <summary>The raster's corners in map coordinates.</summary>
        public RasterExtent Extent => new RasterExtent(
            this.PixelToMap(0, this.ny), this.PixelToMap(this.nx, this.ny),
            this.PixelToMap(this.nx, 0), this.PixelToMap(0, 0));

        /// <summary>
        /// Converts a map position to the fractional cell position on the grid given by its cell
        /// size, rotation (degrees) and lower-left corner. Z is NaN.
        /// </summary>
        public static Pixel MapToPixel(double x, double y, double dx, double dy, double rotation, double xll, double yll)
        {
            double angle = rotation * Math.PI / 180.0;
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            double u = x - xll;
            double v = y - yll;
            return new Pixel((u * cos + v * sin) / dx, (v * cos - u * sin) / dy, float.NaN);
        }

        /// <summary>
        /// Converts a fractional cell position to map coordinates; (i + 0.5, j + 0.5) is the
        /// centre of cell (i, j).
        /// </summary>
        public static Point PixelToMap(double ix, double iy, double dx, double dy, double rotation, double xll, double yll)
        {
            double angle = rotation * Math.PI / 180.0;
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            double gx = ix * dx;
            double gy = iy * dy;
            return new Point(xll + gx * cos - gy * sin, yll + gx * sin + gy * cos);
        }

        /// <summary>Converts a fractional cell position on this grid to map coordinates.</summary>
        public Point PixelToMap(double ix, double iy)
        {
            return PixelToMap(ix, iy, this.dx, this.dy, this.Rotation, this.LowerLeftCorner.X, this.LowerLeftCorner.Y);
        }

        /// <summary>The map position of the centre of cell (i, j).</summary>
        public Point CellCentreToMap(int i, int j)
        {
            return this.PixelToMap(i + 0.5, j + 0.5);
        }

        /// <summary>True when (i, j) is a cell of the grid.</summary>
        internal bool IsInside(int i, int j)
        {
            return i >= 0 && j >= 0 && i < this.nx && j < this.ny;
        }

        /// <summary>The fractional cell position of a map point on this grid.</summary>
        internal Pixel ToFractionalPixel(Point point)
        {
            return MapToPixel(point.X, point.Y, this.dx, this.dy, this.Rotation, this.LowerLeftCorner.X, this.LowerLeftCorner.Y);
        }

        /// <summary>The index of the cell under a map point, or -1 outside the grid.</summary>
        internal int GetCellIndex(Point point)
        {
            var pixel = this.ToFractionalPixel(point);
            if (double.IsNaN(pixel.ix) || double.IsNaN(pixel.iy) || pixel.ix < 0 || pixel.iy < 0
                || pixel.ix >= this.nx || pixel.iy >= this.ny)
            {
                return -1;
            }

            return pixel.FloorX + pixel.FloorY * this.nx;
        }
    }
}
