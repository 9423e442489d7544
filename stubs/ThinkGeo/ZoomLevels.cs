// Stand-in for ThinkGeo.MapSuite.Core (ThinkGeo MapSuite, not to be had): zoom levels (20 scales, each half the
// previous) with the styles a layer draws with, and the extent/scale arithmetic of the map.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ThinkGeo.MapSuite.Core
{
    /// <summary>The last zoom level a zoom level's styles apply to.</summary>
    public enum ApplyUntilZoomLevel
    {
        Level20 = 20
    }

    /// <summary>Drawing quality of the map (carried only).</summary>
    public enum DrawingQuality
    {
        Default
    }

    /// <summary>What the map keeps when it is resized.</summary>
    public enum MapResizeMode
    {
        /// <summary>The centre and the scale stay; more or less of the world shows.</summary>
        PreserveScale
    }

    /// <summary>A zoom level: its scale and the styles used at it.</summary>
    public class ZoomLevel
    {
        internal ZoomLevel(double scale, ApplyUntilZoomLevel level)
        {
            this.Scale = scale;
            this.ApplyUntilZoomLevel = level;
            this.CustomStyles = new Collection<Style>();
        }

        public double Scale { get; }

        public ApplyUntilZoomLevel ApplyUntilZoomLevel { get; set; }

        /// <summary>When not empty, these draw every feature and the default styles are not used.</summary>
        public Collection<Style> CustomStyles { get; }

        public AreaStyle DefaultAreaStyle { get; set; }

        public LineStyle DefaultLineStyle { get; set; }

        public PointStyle DefaultPointStyle { get; set; }

        /// <summary>The styles to draw with: the custom ones, else the defaults that are set.</summary>
        internal IEnumerable<Style> GetStyles()
        {
            if (this.CustomStyles.Count > 0)
            {
                return this.CustomStyles;
            }

            return new Style[] { this.DefaultAreaStyle, this.DefaultLineStyle, this.DefaultPointStyle }.Where(s => s != null);
        }
    }

    /// <summary>The 20 zoom levels, from 1:590591790 (level 1) down, each scale half the previous.</summary>
    public class ZoomLevelSet
    {
        private readonly List<ZoomLevel> _zoomLevels = new List<ZoomLevel>();

        public ZoomLevelSet()
        {
            double scale = 590591790;
            for (int i = 1; i <= 20; i++)
            {
                this._zoomLevels.Add(new ZoomLevel(scale, (ApplyUntilZoomLevel)i));
                scale /= 2;
            }
        }

        public ZoomLevel ZoomLevel01 => this._zoomLevels[0];

        /// <summary>The smallest zoom-level scale not below scale (the largest, if scale is beyond all).</summary>
        public static double GetHigherZoomLevelScale(double scale, ZoomLevelSet zoomLevelSet)
        {
            var higher = zoomLevelSet._zoomLevels.Where(z => z.Scale >= scale).Select(z => z.Scale).ToList();
            return higher.Count > 0 ? higher.Min() : zoomLevelSet._zoomLevels[0].Scale;
        }

        /// <summary>The zoom level whose scale is nearest (by ratio) to the scale of extent on screenWidth pixels.</summary>
        public ZoomLevel GetZoomLevel(RectangleShape worldExtent, double screenWidth, GeographyUnit worldExtentUnit)
        {
            double scale = ExtentHelper.GetScale(worldExtent, (float)screenWidth, worldExtentUnit);
            return this._zoomLevels.OrderBy(z => Math.Abs(Math.Log(z.Scale / scale))).First();
        }
    }

    /// <summary>Extent and scale arithmetic. Scale = world width in inches / screen width in inches (96 dpi).</summary>
    public static class ExtentHelper
    {
        private const double Dpi = 96;
        private const double InchesPerMeter = 39.3700787;
        private const double MetersPerDegree = 111319.490793;

        /// <summary>The world point under screen pixel (x, y).</summary>
        public static PointShape ToWorldCoordinate(RectangleShape worldExtent, float screenX, float screenY, float screenWidth, float screenHeight)
        {
            double x = worldExtent.UpperLeftPoint.X + screenX * worldExtent.Width / screenWidth;
            double y = worldExtent.UpperLeftPoint.Y - screenY * worldExtent.Height / screenHeight;
            return new PointShape(x, y);
        }

        /// <summary>worldExtent widened (or heightened) about its centre to the aspect ratio of the screen.</summary>
        public static RectangleShape GetDrawingExtent(RectangleShape worldExtent, float screenWidth, float screenHeight)
        {
            double width = worldExtent.Width;
            double height = worldExtent.Height;
            if (width / height > screenWidth / screenHeight)
            {
                height = width * screenHeight / screenWidth;
            }
            else
            {
                width = height * screenWidth / screenHeight;
            }

            return RectangleShape.FromCenter(worldExtent.CenterX, worldExtent.CenterY, width, height);
        }

        public static double GetScale(RectangleShape worldExtent, float screenWidth, GeographyUnit worldExtentUnit)
        {
            return worldExtent.Width * GetMetersPerUnit(worldExtentUnit) * InchesPerMeter * Dpi / screenWidth;
        }

        /// <summary>The extent about the centre of worldExtent that has the given scale on the screen.</summary>
        public static RectangleShape ZoomToScale(double targetScale, RectangleShape worldExtent, GeographyUnit worldExtentUnit, float screenWidth, float screenHeight)
        {
            double width = targetScale * screenWidth / Dpi / InchesPerMeter / GetMetersPerUnit(worldExtentUnit);
            double height = width * screenHeight / screenWidth;
            return RectangleShape.FromCenter(worldExtent.CenterX, worldExtent.CenterY, width, height);
        }

        internal static double GetMetersPerUnit(GeographyUnit unit)
        {
            return unit == GeographyUnit.DecimalDegree ? MetersPerDegree : 1.0;
        }

        internal static double GetMetersPerDistanceUnit(DistanceUnit unit)
        {
            return 1.0;
        }
    }
}
