using System;

namespace LANNOLOR.MHydro.CatchmentDelineation.Data
{
    /// <summary>
    /// A position on a raster in cell units, counted from the raster's lower-left corner, with the
    /// value found there. Cell (i, j) spans ix in [i, i + 1) and iy in [j, j + 1).
    /// </summary>
    public class Pixel
    {
        public Pixel(double ix, double iy, float z)
        {
            this.ix = ix;
            this.iy = iy;
            this.Z = z;
        }

        /// <summary>Fractional column position.</summary>
        public double ix { get; }

        /// <summary>Fractional row position (0 at the bottom edge).</summary>
        public double iy { get; }

        /// <summary>The column of the cell holding the position.</summary>
        public int FloorX => (int)Math.Floor(this.ix);

        /// <summary>The row of the cell holding the position.</summary>
        public int FloorY => (int)Math.Floor(this.iy);

        /// <summary>The value at the position (NaN when no raster value was looked up).</summary>
        public float Z { get; }
    }
}
