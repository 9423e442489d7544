using System;
using System.Globalization;
using LANNOLOR.Solutions.GISManager.Common;

namespace LANNOLOR.MHydro.CatchmentDelineation.Data
{
    /// <summary>
    /// Elevations on the grid; cells holding DelVal (or NaN) are undefined.
    /// </summary>
    public class ElevationRaster : BaseRaster
    {
        public ElevationRaster(Point origin, int nx, int ny, double dx, double dy, double rotation, float delVal, float[] values)
            : base(origin, nx, ny, dx, dy, rotation)
        {
            if (values == null || values.Length != nx * ny)
            {
                throw new ArgumentException("The elevation values do not fit the raster size.", nameof(values));
            }

            this.DelVal = delVal;
            this.fArrar = values;
        }

        /// <summary>The elevations, index i + j * nx.</summary>
        public float[] fArrar { get; }

        /// <summary>The value marking undefined cells.</summary>
        public float DelVal { get; }

        /// <summary>True when the cell at index holds an elevation.</summary>
        internal bool IsDefined(int index)
        {
            float value = this.fArrar[index];
            return value != this.DelVal && !float.IsNaN(value);
        }

        /// <summary>
        /// The fractional cell position of a map point, with Z the elevation there (DelVal when
        /// undefined or outside).
        /// </summary>
        public Pixel MapToPixel(Point point)
        {
            var pixel = this.ToFractionalPixel(point);
            float z = this.DelVal;
            if (this.IsInside(pixel.FloorX, pixel.FloorY))
            {
                z = this.fArrar[pixel.FloorX + pixel.FloorY * this.nx];
            }

            return new Pixel(pixel.ix, pixel.iy, z);
        }

        /// <summary>The elevation at the pixel as text, or "outside" / "undefined".</summary>
        public string GetZValueStr(Pixel pixel)
        {
            if (!this.IsInside(pixel.FloorX, pixel.FloorY))
            {
                return "outside";
            }

            int index = pixel.FloorX + pixel.FloorY * this.nx;
            if (!this.IsDefined(index))
            {
                return "undefined";
            }

            return this.fArrar[index].ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The cells between the two map points (their cell columns and rows, the upper-right
        /// cell excluded) as a new raster with its own lower-left corner.
        /// </summary>
        public ElevationRaster Cropping(Point lowerLeft, Point upperRight)
        {
            var a = this.MapToPixel(lowerLeft);
            var b = this.MapToPixel(upperRight);
            int i0 = Math.Max(0, Math.Min(a.FloorX, b.FloorX));
            int i1 = Math.Min(this.nx, Math.Max(a.FloorX, b.FloorX));
            int j0 = Math.Max(0, Math.Min(a.FloorY, b.FloorY));
            int j1 = Math.Min(this.ny, Math.Max(a.FloorY, b.FloorY));
            if (i1 <= i0 || j1 <= j0)
            {
                throw new Exception("The working area does not overlap the elevation raster.");
            }

            int cropNx = i1 - i0;
            int cropNy = j1 - j0;
            var values = new float[cropNx * cropNy];
            for (int j = 0; j < cropNy; j++)
            {
                Array.Copy(this.fArrar, i0 + (j0 + j) * this.nx, values, j * cropNx, cropNx);
            }

            return new ElevationRaster(this.PixelToMap(i0, j0), cropNx, cropNy, this.dx, this.dy, this.Rotation, this.DelVal, values);
        }

        /// <summary>
        /// Blocks of factor x factor cells become one cell holding the mean of their defined
        /// cells (undefined when none); partial blocks at the top and right are dropped.
        /// </summary>
        public ElevationRaster Resample(int factor)
        {
            if (factor < 1)
            {
                throw new ArgumentException("The resampling factor must be at least 1.", nameof(factor));
            }

            int newNx = this.nx / factor;
            int newNy = this.ny / factor;
            if (newNx == 0 || newNy == 0)
            {
                throw new Exception("The resampling factor is larger than the raster.");
            }

            var values = new float[newNx * newNy];
            for (int J = 0; J < newNy; J++)
            {
                for (int I = 0; I < newNx; I++)
                {
                    double sum = 0;
                    int count = 0;
                    for (int j = J * factor; j < (J + 1) * factor; j++)
                    {
                        for (int i = I * factor; i < (I + 1) * factor; i++)
                        {
                            int index = i + j * this.nx;
                            if (this.IsDefined(index))
                            {
                                sum += this.fArrar[index];
                                count++;
                            }
                        }
                    }

                    values[I + J * newNx] = count > 0 ? (float)(sum / count) : this.DelVal;
                }
            }

            return new ElevationRaster(this.LowerLeftCorner, newNx, newNy, this.dx * factor, this.dy * factor, this.Rotation, this.DelVal, values);
        }
    }
}
