// Stand-in for ThinkGeo.MapSuite.Core (ThinkGeo MapSuite, not to be had): colours, pens, brushes and the styles
// that draw features with GDI+ (System.Drawing).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using NetTopologySuite.Geometries;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace ThinkGeo.MapSuite.Core
{
    /// <summary>An ARGB colour.</summary>
    public struct GeoColor
    {
        public GeoColor(int red, int green, int blue)
            : this(255, red, green, blue)
        {
        }

        public GeoColor(int alpha, int red, int green, int blue)
        {
            this.AlphaComponent = alpha;
            this.RedComponent = red;
            this.GreenComponent = green;
            this.BlueComponent = blue;
        }

        public int AlphaComponent { get; }

        public int RedComponent { get; }

        public int GreenComponent { get; }

        public int BlueComponent { get; }

        public static GeoColor FromArgb(int alpha, int red, int green, int blue)
        {
            return new GeoColor(alpha, red, green, blue);
        }

        /// <summary>baseColor with another alpha.</summary>
        public static GeoColor FromArgb(int alpha, GeoColor baseColor)
        {
            return new GeoColor(alpha, baseColor.RedComponent, baseColor.GreenComponent, baseColor.BlueComponent);
        }

        internal Color ToColor()
        {
            return Color.FromArgb(this.AlphaComponent, this.RedComponent, this.GreenComponent, this.BlueComponent);
        }

        /// <summary>Named colours (same values as System.Drawing's).</summary>
        public static class StandardColors
        {
            public static GeoColor Black => new GeoColor(0, 0, 0);

            public static GeoColor LightBlue => new GeoColor(173, 216, 230);
        }
    }

    /// <summary>A pen: colour and width in pixels.</summary>
    public class GeoPen
    {
        public GeoPen(GeoColor color, int width)
        {
            this.Color = color;
            this.Width = width;
        }

        public GeoColor Color { get; set; }

        public float Width { get; set; }

        internal Pen ToPen()
        {
            return new Pen(this.Color.ToColor(), this.Width) { LineJoin = LineJoin.Round };
        }
    }

    /// <summary>A solid fill.</summary>
    public class GeoSolidBrush
    {
        public GeoSolidBrush(GeoColor color)
        {
            this.Color = color;
        }

        public GeoColor Color { get; set; }

        internal Brush ToBrush()
        {
            return new SolidBrush(this.Color.ToColor());
        }
    }

    /// <summary>Base of the styles; a style draws the parts of a geometry it is made for.</summary>
    public abstract class Style
    {
        internal abstract void Draw(NtsGeometry geometry, Graphics graphics, ScreenTransform transform);
    }

    /// <summary>Draws lines (line strings).</summary>
    public class LineStyle : Style
    {
        public LineStyle(GeoPen outerPen)
        {
            this.OuterPen = outerPen;
        }

        public GeoPen OuterPen { get; set; }

        internal override void Draw(NtsGeometry geometry, Graphics graphics, ScreenTransform transform)
        {
            if (this.OuterPen == null)
            {
                return;
            }

            using (var pen = this.OuterPen.ToPen())
            {
                foreach (var line in Parts<LineString>(geometry).Where(l => !(l is LinearRing) && l.NumPoints > 1))
                {
                    graphics.DrawLines(pen, transform.ToScreen(line.Coordinates));
                }
            }
        }

        internal static System.Collections.Generic.IEnumerable<T> Parts<T>(NtsGeometry geometry)
            where T : NtsGeometry
        {
            for (int i = 0; i < geometry.NumGeometries; i++)
            {
                var part = geometry.GetGeometryN(i);
                if (part is GeometryCollection)
                {
                    foreach (var inner in Parts<T>(part))
                    {
                        yield return inner;
                    }
                }
                else if (part is T typed && !part.IsEmpty)
                {
                    yield return typed;
                }
            }
        }
    }

    /// <summary>Draws areas (polygons): fill, then outline.</summary>
    public class AreaStyle : Style
    {
        public AreaStyle()
        {
        }

        public AreaStyle(GeoPen outlinePen, GeoSolidBrush fillSolidBrush)
        {
            this.OutlinePen = outlinePen;
            this.FillSolidBrush = fillSolidBrush;
        }

        public GeoPen OutlinePen { get; set; }

        public GeoSolidBrush FillSolidBrush { get; set; }

        internal override void Draw(NtsGeometry geometry, Graphics graphics, ScreenTransform transform)
        {
            foreach (var polygon in LineStyle.Parts<Polygon>(geometry))
            {
                using (var path = new GraphicsPath(FillMode.Alternate))
                {
                    path.AddPolygon(transform.ToScreen(polygon.ExteriorRing.Coordinates));
                    foreach (var hole in polygon.InteriorRings)
                    {
                        path.AddPolygon(transform.ToScreen(hole.Coordinates));
                    }

                    if (this.FillSolidBrush != null)
                    {
                        using (var brush = this.FillSolidBrush.ToBrush())
                        {
                            graphics.FillPath(brush, path);
                        }
                    }

                    if (this.OutlinePen != null)
                    {
                        using (var pen = this.OutlinePen.ToPen())
                        {
                            graphics.DrawPath(pen, path);
                        }
                    }
                }
            }
        }
    }

    /// <summary>The symbol a point style draws.</summary>
    public enum PointSymbolType
    {
        Circle
    }

    /// <summary>Draws points as a filled symbol of the given size in pixels.</summary>
    public class PointStyle : Style
    {
        public PointStyle(PointSymbolType symbolType, GeoSolidBrush symbolSolidBrush, int symbolSize)
        {
            // symbolType is not stored, and every point is drawn as a filled circle; ThinkGeo's
            // PointStyle keeps it as SymbolType and draws the symbol chosen.
            this.SymbolSolidBrush = symbolSolidBrush;
            this.SymbolSize = symbolSize;
        }

        public GeoSolidBrush SymbolSolidBrush { get; set; }

        public float SymbolSize { get; set; }

        internal override void Draw(NtsGeometry geometry, Graphics graphics, ScreenTransform transform)
        {
            if (this.SymbolSolidBrush == null)
            {
                return;
            }

            using (var brush = this.SymbolSolidBrush.ToBrush())
            {
                foreach (var point in LineStyle.Parts<NetTopologySuite.Geometries.Point>(geometry))
                {
                    var center = transform.ToScreen(point.X, point.Y);
                    float size = this.SymbolSize;
                    graphics.FillEllipse(brush, center.X - size / 2, center.Y - size / 2, size, size);
                }
            }
        }
    }

    /// <summary>World to screen mapping for an extent drawn on width x height pixels.</summary>
    internal sealed class ScreenTransform
    {
        public ScreenTransform(RectangleShape extent, int width, int height)
        {
            this.Extent = extent;
            this.Width = width;
            this.Height = height;
        }

        public RectangleShape Extent { get; }

        public int Width { get; }

        public int Height { get; }

        public PointF ToScreen(double x, double y)
        {
            // GDI+ overflows on huge coordinates, which far zoomed-in features can have.
            double sx = (x - this.Extent.UpperLeftPoint.X) * this.Width / this.Extent.Width;
            double sy = (this.Extent.UpperLeftPoint.Y - y) * this.Height / this.Extent.Height;
            return new PointF((float)Math.Max(-1e6, Math.Min(1e6, sx)), (float)Math.Max(-1e6, Math.Min(1e6, sy)));
        }

        public PointF[] ToScreen(Coordinate[] coordinates)
        {
            return coordinates.Select(c => this.ToScreen(c.X, c.Y)).ToArray();
        }
    }
}
