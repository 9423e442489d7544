// Stand-in for LANNOLOR.Solutions.GISManager.Common (the maker's GIS geometry library, not to be had):
// points and well-known geometries, with WKB and WKT through NetTopologySuite.
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.IO;
using Nts = NetTopologySuite.Geometries;

namespace LANNOLOR.Solutions.GISManager.Common
{
    /// <summary>A point in map coordinates.</summary>
    public class Point
    {
        public Point(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; }

        public double Y { get; }
    }

    /// <summary>A geometry held as well-known binary.</summary>
    public class Geometry
    {
        public byte[] WellKnownBinary { get; set; }

        public string ToWKT()
        {
            return new WKTWriter().Write(new WKBReader().Read(this.WellKnownBinary));
        }

        /// <summary>
        /// Reads the binary into the typed geometry it holds: a line string or a (multi)polygon.
        /// The flag is accepted as the callers pass it; the stand-in gives it no meaning.
        /// </summary>
        public static WellKnownGeometry ToWellKnownGeometry(Geometry geometry, bool flag)
        {
            return WellKnownGeometry.FromNts(new WKBReader().Read(geometry.WellKnownBinary));
        }
    }

    /// <summary>Base of the typed well-known geometries.</summary>
    public abstract class WellKnownGeometry
    {
        internal abstract Nts.Geometry ToNts();

        public byte[] ToBinary()
        {
            return new WKBWriter().Write(this.ToNts());
        }

        public Geometry ToGeometry()
        {
            return new Geometry { WellKnownBinary = this.ToBinary() };
        }

        internal static WellKnownGeometry FromNts(Nts.Geometry geometry)
        {
            switch (geometry)
            {
                case Nts.LineString line:
                    return new WellKnownLineString(ToPoints(line.Coordinates));
                case Nts.Polygon polygon:
                    return new WellKnownMultiPolygon(new[] { ToRings(polygon) });
                case Nts.MultiPolygon multiPolygon:
                    return new WellKnownMultiPolygon(multiPolygon.Geometries.Cast<Nts.Polygon>().Select(ToRings));
                default:
                    throw new System.NotSupportedException("Geometry type not supported: " + geometry.GeometryType);
            }
        }

        private static List<Point> ToPoints(Nts.Coordinate[] coordinates)
        {
            return coordinates.Select(c => new Point(c.X, c.Y)).ToList();
        }

        private static List<List<Point>> ToRings(Nts.Polygon polygon)
        {
            var rings = new List<List<Point>> { ToPoints(polygon.ExteriorRing.Coordinates) };
            rings.AddRange(polygon.InteriorRings.Select(r => ToPoints(r.Coordinates)));
            return rings;
        }

        internal static Nts.Coordinate[] ToCoordinates(IEnumerable<Point> points)
        {
            return points.Select(p => new Nts.Coordinate(p.X, p.Y)).ToArray();
        }
    }

    /// <summary>A line string through its points.</summary>
    public class WellKnownLineString : WellKnownGeometry
    {
        public WellKnownLineString(IEnumerable<Point> points)
        {
            this.Points = points.ToList();
        }

        public List<Point> Points { get; }

        internal override Nts.Geometry ToNts()
        {
            return Nts.GeometryFactory.Default.CreateLineString(ToCoordinates(this.Points));
        }
    }

    /// <summary>
    /// Polygons, each a list of closed rings: the outer ring first, then its holes.
    /// </summary>
    public class WellKnownMultiPolygon : WellKnownGeometry
    {
        public WellKnownMultiPolygon(IEnumerable<List<List<Point>>> polygons)
        {
            this.Polygons = polygons.ToList();
        }

        public List<List<List<Point>>> Polygons { get; }

        internal override Nts.Geometry ToNts()
        {
            var factory = Nts.GeometryFactory.Default;
            return factory.CreateMultiPolygon(this.Polygons.Select(rings => factory.CreatePolygon(
                factory.CreateLinearRing(ToCoordinates(rings[0])),
                rings.Skip(1).Select(r => factory.CreateLinearRing(ToCoordinates(r))).ToArray())).ToArray());
        }
    }
}
