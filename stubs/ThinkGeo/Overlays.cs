// Stand-in for ThinkGeo.MapSuite.DesktopEdition (ThinkGeo MapSuite, not to be had): the overlays of the map —
// layers, adornments and the track overlay that turns clicks into map clicks or a digitized polygon.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ThinkGeo.MapSuite.Core;

namespace ThinkGeo.MapSuite.DesktopEdition
{
    /// <summary>An overlay of layers, drawn in the order they were added.</summary>
    public class LayerOverlay : Overlay
    {
        public LayerOverlay()
        {
            this.Layers = new GeoCollection<Layer>();
        }

        public GeoCollection<Layer> Layers { get; }

        public override void Draw(Graphics graphics, RectangleShape extent, int width, int height)
        {
            var transform = new ScreenTransform(extent, width, height);
            foreach (var layer in this.Layers.ToList())
            {
                layer.Draw(graphics, transform, this.MapUnit);
            }
        }
    }

    /// <summary>The overlay of adornment layers (scale line), drawn above the other overlays.</summary>
    public class AdornmentOverlay : Overlay
    {
        public AdornmentOverlay()
        {
            this.Layers = new GeoCollection<Layer>();
        }

        public GeoCollection<Layer> Layers { get; }

        /// <summary>Carried only: the stand-in draws no logo.</summary>
        public bool ShowLogo { get; set; }

        public override void Draw(Graphics graphics, RectangleShape extent, int width, int height)
        {
            var transform = new ScreenTransform(extent, width, height);
            foreach (var layer in this.Layers.ToList())
            {
                layer.Draw(graphics, transform, this.MapUnit);
            }
        }
    }

    /// <summary>What a left click on the map does.</summary>
    public enum TrackMode
    {
        /// <summary>A click raises MapMouseClick.</summary>
        None,

        /// <summary>Clicks add vertices; a double click closes the polygon and raises TrackEnded.</summary>
        Polygon
    }

    /// <summary>Where the mouse was, in world coordinates.</summary>
    public class InteractionArguments
    {
        internal InteractionArguments(double worldX, double worldY)
        {
            this.WorldX = worldX;
            this.WorldY = worldY;
        }

        public double WorldX { get; }

        public double WorldY { get; }
    }

    public class MapMouseClickInteractiveOverlayEventArgs : EventArgs
    {
        internal MapMouseClickInteractiveOverlayEventArgs(InteractionArguments interactionArguments)
        {
            this.InteractionArguments = interactionArguments;
        }

        public InteractionArguments InteractionArguments { get; }
    }

    public class TrackEndedTrackInteractiveOverlayEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Handles left clicks on the map. With TrackMode.None a click raises MapMouseClick; with TrackMode.Polygon
    /// clicks add vertices and a double click closes the polygon into TrackShapeLayer and raises TrackEnded.
    /// </summary>
    public class TrackInteractiveOverlay : Overlay
    {
        private readonly List<Vertex> _trackVertices = new List<Vertex>();
        private TrackMode _trackMode;

        public TrackInteractiveOverlay()
        {
            this.TrackShapeLayer = new InMemoryFeatureLayer();
            var zoomLevel = this.TrackShapeLayer.ZoomLevelSet.ZoomLevel01;
            zoomLevel.DefaultAreaStyle = new AreaStyle(new GeoPen(GeoColor.FromArgb(255, 0, 0, 255), 2),
                                                       new GeoSolidBrush(GeoColor.FromArgb(80, 0, 0, 255)));
            zoomLevel.DefaultLineStyle = new LineStyle(new GeoPen(GeoColor.FromArgb(255, 0, 0, 255), 2));
            zoomLevel.DefaultPointStyle = new PointStyle(PointSymbolType.Circle, new GeoSolidBrush(GeoColor.FromArgb(255, 0, 0, 255)), 6);
        }

        public event EventHandler<MapMouseClickInteractiveOverlayEventArgs> MapMouseClick;

        public event EventHandler<TrackEndedTrackInteractiveOverlayEventArgs> TrackEnded;

        /// <summary>Changing the mode drops a polygon being tracked.</summary>
        public TrackMode TrackMode
        {
            get
            {
                return this._trackMode;
            }

            set
            {
                this._trackMode = value;
                this._trackVertices.Clear();
            }
        }

        /// <summary>The finished track shapes.</summary>
        public InMemoryFeatureLayer TrackShapeLayer { get; }

        public override void Draw(Graphics graphics, RectangleShape extent, int width, int height)
        {
            var transform = new ScreenTransform(extent, width, height);
            this.TrackShapeLayer.Draw(graphics, transform, this.MapUnit);
            if (this._trackVertices.Count == 0)
            {
                return;
            }

            var points = this._trackVertices.Select(v => transform.ToScreen(v.X, v.Y)).ToArray();
            using (var pen = new Pen(Color.Blue, 2))
            {
                if (points.Length > 1)
                {
                    graphics.DrawLines(pen, points);
                }

                foreach (var point in points)
                {
                    graphics.FillRectangle(Brushes.Blue, point.X - 3, point.Y - 3, 6, 6);
                }
            }
        }

        /// <summary>A left click (button released) at a world point: raises MapMouseClick with TrackMode.None.</summary>
        internal void MouseClick(double worldX, double worldY)
        {
            if (this.TrackMode == TrackMode.None)
            {
                this.MapMouseClick?.Invoke(this, new MapMouseClickInteractiveOverlayEventArgs(new InteractionArguments(worldX, worldY)));
            }
        }

        /// <summary>
        /// A left button press at a world point; clicks is 2 for the second press of a double click. With
        /// TrackMode.Polygon a press adds a vertex and a double click closes the polygon. Returns whether the
        /// overlay needs redrawing.
        /// </summary>
        internal bool MouseDown(double worldX, double worldY, int clicks)
        {
            if (this.TrackMode != TrackMode.Polygon)
            {
                return false;
            }

            if (clicks == 1)
            {
                this._trackVertices.Add(new Vertex(worldX, worldY));
                return true;
            }

            // The first press of the double click has already added its vertex.
            if (this._trackVertices.Count >= 3)
            {
                var polygon = new PolygonShape();
                foreach (var vertex in this._trackVertices)
                {
                    polygon.OuterRing.Vertices.Add(vertex);
                }

                polygon.OuterRing.Vertices.Add(this._trackVertices[0]);
                this.TrackShapeLayer.InternalFeatures.Add(new Feature(polygon));
                this.TrackEnded?.Invoke(this, new TrackEndedTrackInteractiveOverlayEventArgs());
            }

            // A double click with fewer than three vertices closes nothing, but drops them too.
            this._trackVertices.Clear();
            return true;
        }
    }
}
