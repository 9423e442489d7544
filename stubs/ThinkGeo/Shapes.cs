// Stand-in for ThinkGeo.MapSuite.Core (ThinkGeo MapSuite, not to be had): the shapes the form and the manager use.
// Each shape keeps its own vertices; WKB/WKT, distances and closest points are computed through NetTopologySuite.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Distance;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace ThinkGeo.MapSuite.Core
{
    /// <summary>Unit of the coordinates of a map or a shape.</summary>
    public enum GeographyUnit
    {
        DecimalDegree,
        Meter
    }

    /// <summary>Unit of a distance.</summary>
    public enum DistanceUnit
    {
        Meter
    }

    /// <summary>A coordinate pair.</summary>
    public struct Vertex
    {
        public Vertex(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    /// <summary>Base of all shapes; the geometric work is done on the NetTopologySuite equivalent.</summary>
    public abstract class BaseShape
    {
        internal static readonly GeometryFactory Factory = new GeometryFactory();

        /// <summary>Builds the shape of the right kind (point, line, polygon, multipolygon) from WKB.</summary>
        public static BaseShape CreateShapeFromWellKnownData(byte[] wellKnownBinary)
        {
            return FromGeometry(new WKBReader().Read(wellKnownBinary));
        }

        public byte[] GetWellKnownBinary()
        {
            return new WKBWriter().Write(this.ToGeometry());
        }

        /// <summary>The point of this shape nearest to targetShape (planar, in the shape's own units).</summary>
        public PointShape GetClosestPointTo(PointShape targetShape, GeographyUnit shapeUnit)
        {
            var nearest = DistanceOp.NearestPoints(this.ToGeometry(), targetShape.ToGeometry());
            return new PointShape(nearest[0].X, nearest[0].Y);
        }

        /// <summary>The planar distance to targetShape, converted from shapeUnit to distanceUnit.</summary>
        public double GetDistanceTo(BaseShape targetShape, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            // The distance is measured in the plane, in the shape's own units, and then scaled by
            // ExtentHelper's factor for shapeUnit; ThinkGeo measures decimal-degree shapes along
            // the earth's surface instead.
            double distance = this.ToGeometry().Distance(targetShape.ToGeometry());
            return distance * ExtentHelper.GetMetersPerUnit(shapeUnit) / ExtentHelper.GetMetersPerDistanceUnit(distanceUnit);
        }

        /// <summary>A new shape of the same kind with every vertex passed through convert.</summary>
        public BaseShape ConvertVertices(Func<double, double, Vertex> convert)
        {
            return FromGeometry(ConvertGeometry(this.ToGeometry(), convert));
        }

        internal abstract NtsGeometry ToGeometry();

        internal static BaseShape FromGeometry(NtsGeometry geometry)
        {
            switch (geometry)
            {
                case Point point:
                    return new PointShape(point.X, point.Y);
                case LinearRing ring:
                    return new LineShape(ToVertices(ring.Coordinates));
                case LineString line:
                    return new LineShape(ToVertices(line.Coordinates));
                case Polygon polygon:
                    return PolygonShape.FromPolygon(polygon);
                case MultiPolygon multiPolygon:
                    var shape = new MultipolygonShape();
                    foreach (Polygon part in multiPolygon.Geometries)
                    {
                        shape.Polygons.Add(PolygonShape.FromPolygon(part));
                    }

                    return shape;
                default:
                    throw new NotSupportedException("Geometry type not supported: " + geometry.GeometryType);
            }
        }

        /// <summary>A copy of geometry with every coordinate passed through convert.</summary>
        internal static NtsGeometry ConvertGeometry(NtsGeometry geometry, Func<double, double, Vertex> convert)
        {
            var copy = geometry.Copy();
            copy.Apply(new ConvertFilter(convert));
            return copy;
        }

        internal static Vertex[] ToVertices(Coordinate[] coordinates)
        {
            return coordinates.Select(c => new Vertex(c.X, c.Y)).ToArray();
        }

        internal static Coordinate[] ToCoordinates(Collection<Vertex> vertices, bool closed)
        {
            var coordinates = vertices.Select(v => new Coordinate(v.X, v.Y)).ToList();
            if (closed && coordinates.Count > 0 && !coordinates[0].Equals2D(coordinates[coordinates.Count - 1]))
            {
                coordinates.Add(coordinates[0].Copy());
            }

            return coordinates.ToArray();
        }

        private sealed class ConvertFilter : ICoordinateSequenceFilter
        {
            private readonly Func<double, double, Vertex> _convert;

            public ConvertFilter(Func<double, double, Vertex> convert)
            {
                this._convert = convert;
            }

            public bool Done => false;

            public bool GeometryChanged => true;

            public void Filter(CoordinateSequence seq, int i)
            {
                var vertex = this._convert(seq.GetX(i), seq.GetY(i));
                seq.SetX(i, vertex.X);
                seq.SetY(i, vertex.Y);
            }
        }
    }

    /// <summary>A point.</summary>
    public class PointShape : BaseShape
    {
        public PointShape(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public PointShape(Vertex vertex)
            : this(vertex.X, vertex.Y)
        {
        }

        public double X { get; set; }

        public double Y { get; set; }

        internal override NtsGeometry ToGeometry()
        {
            return Factory.CreatePoint(new Coordinate(this.X, this.Y));
        }
    }

    /// <summary>A polyline.</summary>
    public class LineShape : BaseShape
    {
        public LineShape()
        {
            this.Vertices = new Collection<Vertex>();
        }

        /// <summary>From the WKB of a line string (or a multi line string of one line).</summary>
        public LineShape(byte[] wellKnownBinary)
            : this()
        {
            var geometry = new WKBReader().Read(wellKnownBinary);
            if (geometry is MultiLineString multiLine && multiLine.NumGeometries == 1)
            {
                geometry = multiLine.GetGeometryN(0);
            }

            if (!(geometry is LineString line))
            {
                throw new ArgumentException("The well-known binary is not a line string: " + geometry.GeometryType);
            }

            foreach (var vertex in ToVertices(line.Coordinates))
            {
                this.Vertices.Add(vertex);
            }
        }

        internal LineShape(Vertex[] vertices)
        {
            this.Vertices = new Collection<Vertex>(vertices.ToList());
        }

        public Collection<Vertex> Vertices { get; }

        internal override NtsGeometry ToGeometry()
        {
            return Factory.CreateLineString(ToCoordinates(this.Vertices, false));
        }
    }

    /// <summary>A closed ring of vertices; the boundary of a polygon.</summary>
    public class RingShape : BaseShape
    {
        public RingShape()
        {
            this.Vertices = new Collection<Vertex>();
        }

        internal RingShape(Vertex[] vertices)
        {
            this.Vertices = new Collection<Vertex>(vertices.ToList());
        }

        public Collection<Vertex> Vertices { get; }

        internal LinearRing ToLinearRing()
        {
            return Factory.CreateLinearRing(ToCoordinates(this.Vertices, true));
        }

        internal override NtsGeometry ToGeometry()
        {
            return Factory.CreatePolygon(this.ToLinearRing());
        }
    }

    /// <summary>A polygon: an outer ring and optional holes.</summary>
    public class PolygonShape : BaseShape
    {
        public PolygonShape()
        {
            this.OuterRing = new RingShape();
            this.InnerRings = new Collection<RingShape>();
        }

        public RingShape OuterRing { get; set; }

        public Collection<RingShape> InnerRings { get; }

        internal static PolygonShape FromPolygon(Polygon polygon)
        {
            var shape = new PolygonShape();
            shape.OuterRing = new RingShape(ToVertices(polygon.ExteriorRing.Coordinates));
            foreach (var hole in polygon.InteriorRings)
            {
                shape.InnerRings.Add(new RingShape(ToVertices(hole.Coordinates)));
            }

            return shape;
        }

        internal Polygon ToPolygon()
        {
            if (this.OuterRing == null || this.OuterRing.Vertices.Count == 0)
            {
                return Factory.CreatePolygon();
            }

            return Factory.CreatePolygon(this.OuterRing.ToLinearRing(), this.InnerRings.Select(r => r.ToLinearRing()).ToArray());
        }

        internal override NtsGeometry ToGeometry()
        {
            return this.ToPolygon();
        }
    }

    /// <summary>Several polygons; a catchment.</summary>
    public class MultipolygonShape : BaseShape
    {
        public MultipolygonShape()
        {
            this.Polygons = new Collection<PolygonShape>();
        }

        /// <summary>From WKT of a multipolygon (also "MULTIPOLYGON EMPTY") or a single polygon.</summary>
        public MultipolygonShape(string wellKnownText)
            : this()
        {
            var geometry = new WKTReader().Read(wellKnownText);
            for (int i = 0; i < geometry.NumGeometries; i++)
            {
                if (!(geometry.GetGeometryN(i) is Polygon polygon))
                {
                    throw new ArgumentException("The well-known text is not a multipolygon: " + geometry.GeometryType);
                }

                if (!polygon.IsEmpty)
                {
                    this.Polygons.Add(PolygonShape.FromPolygon(polygon));
                }
            }
        }

        public Collection<PolygonShape> Polygons { get; }

        internal override NtsGeometry ToGeometry()
        {
            return Factory.CreateMultiPolygon(this.Polygons.Select(p => p.ToPolygon()).ToArray());
        }
    }

    /// <summary>An axis-aligned rectangle given by its upper-left and lower-right corners; map extents.</summary>
    public class RectangleShape : BaseShape
    {
        public RectangleShape(double upperLeftX, double upperLeftY, double lowerRightX, double lowerRightY)
        {
            this.UpperLeftPoint = new PointShape(upperLeftX, upperLeftY);
            this.LowerRightPoint = new PointShape(lowerRightX, lowerRightY);
        }

        public PointShape UpperLeftPoint { get; }

        public PointShape LowerRightPoint { get; }

        public double Width => this.LowerRightPoint.X - this.UpperLeftPoint.X;

        public double Height => this.UpperLeftPoint.Y - this.LowerRightPoint.Y;

        internal double CenterX => (this.UpperLeftPoint.X + this.LowerRightPoint.X) / 2;

        internal double CenterY => (this.UpperLeftPoint.Y + this.LowerRightPoint.Y) / 2;

        internal static RectangleShape FromCenter(double centerX, double centerY, double width, double height)
        {
            return new RectangleShape(centerX - width / 2, centerY + height / 2, centerX + width / 2, centerY - height / 2);
        }

        internal override NtsGeometry ToGeometry()
        {
            var ul = this.UpperLeftPoint;
            var lr = this.LowerRightPoint;
            return Factory.CreatePolygon(new[]
            {
                new Coordinate(ul.X, ul.Y), new Coordinate(lr.X, ul.Y), new Coordinate(lr.X, lr.Y),
                new Coordinate(ul.X, lr.Y), new Coordinate(ul.X, ul.Y)
            });
        }
    }
}
