// Stand-in for LANNOLOR.Projections (the maker's projection library, not to be had): a grid placed in a
// coordinate system by its origin in longitude/latitude and its orientation, through ProjNET.
using System;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace LANNOLOR.Projections
{
    /// <summary>
    /// A local grid whose origin lies at (long0, lat0) and whose y-axis points orientation degrees
    /// clockwise from true north. Grid coordinates are in meters and map to coordinates of the
    /// coordinate system, also given in meters (projected values times the system's meters per unit).
    /// For a geographic system the grid coordinates are taken in degrees and true north is grid north.
    /// </summary>
    public class Cartography
    {
        /// <summary>Origin in the coordinate system.</summary>
        private readonly double _easting0;
        private readonly double _northing0;

        /// <summary>
        /// The flag is accepted as the callers pass it (true); the stand-in gives it no meaning.
        /// </summary>
        public Cartography(string wkt, double long0, double lat0, double orientation, bool flag)
        {
            var cs = new CoordinateSystemFactory().CreateFromWkt(wkt);
            var projected = cs as ProjectedCoordinateSystem;
            if (projected == null)
            {
                this._easting0 = long0;
                this._northing0 = lat0;
                this.ProjectionNorth = orientation;
                return;
            }

            var transform = new CoordinateTransformationFactory()
                .CreateFromCoordinateSystems(projected.GeographicCoordinateSystem, projected).MathTransform;
            double metersPerUnit = projected.LinearUnit.MetersPerUnit;
            double[] origin = transform.Transform(new[] { long0, lat0 });
            this._easting0 = origin[0] * metersPerUnit;
            this._northing0 = origin[1] * metersPerUnit;

            // True north at the origin, measured clockwise from grid north (the meridian convergence),
            // taken from a point a little to the north (or south, near the north pole).
            double step = lat0 < 89.0 ? 1e-4 : -1e-4;
            double[] north = transform.Transform(new[] { long0, lat0 + step });
            double convergence = Math.Atan2((north[0] - origin[0]) * Math.Sign(step), (north[1] - origin[1]) * Math.Sign(step)) * 180.0 / Math.PI;
            this.ProjectionNorth = orientation + convergence;
        }

        /// <summary>
        /// The grid's y-axis direction in degrees clockwise from the coordinate system's (grid) north
        /// at the origin: the orientation corrected by the meridian convergence.
        /// </summary>
        public double ProjectionNorth { get; }

        /// <summary>Grid coordinates (x, y) relative to the origin into the coordinate system.</summary>
        public void Xy2Proj(double x, double y, out double easting, out double northing)
        {
            double a = this.ProjectionNorth * Math.PI / 180.0;
            easting = this._easting0 + x * Math.Cos(a) + y * Math.Sin(a);
            northing = this._northing0 - x * Math.Sin(a) + y * Math.Cos(a);
        }
    }
}
