// Stand-in for ThinkGeo.MapSuite.DesktopEdition (ThinkGeo MapSuite, not to be had): the map control. A plain,
// double-buffered control that draws its overlays in order, zooms and pans its extent (by a drag too), and
// passes left clicks to its track overlay.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using ThinkGeo.MapSuite.Core;

namespace ThinkGeo.MapSuite.DesktopEdition
{
    /// <summary>Keyboard focus behaviour (carried only).</summary>
    public enum MapFocusMode
    {
        Default
    }

    /// <summary>Threading of the drawing (carried only: the stand-in draws on the UI thread).</summary>
    public enum MapThreadingMode
    {
        Default
    }

    /// <summary>Snapping of zooms to zoom levels (carried only).</summary>
    public enum ZoomLevelSnappingMode
    {
        Default
    }

    /// <summary>Direction the view moves in.</summary>
    public enum PanDirection
    {
        Up,
        Down,
        Left,
        Right
    }

    /// <summary>The map control.</summary>
    public class WinformsMap : Control
    {
        private RectangleShape _currentExtent = new RectangleShape(-180, 90, 180, -90);
        private Size _lastSize;
        private Point? _dragStart;
        private RectangleShape _dragExtent;
        private bool _dragged;

        public WinformsMap()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                          | ControlStyles.ResizeRedraw, true);
            this.Overlays = new GeoCollection<Overlay>();
            this.AdornmentOverlay = new AdornmentOverlay();
            this.TrackOverlay = new TrackInteractiveOverlay();
            this.ZoomLevelSet = new ZoomLevelSet();
            this.MapUnit = GeographyUnit.DecimalDegree;
            this.MinimumScale = 0;
            this.MaximumScale = double.MaxValue;
            this._lastSize = this.Size;
        }

        /// <summary>The overlays, drawn in this order (the first at the bottom).</summary>
        public GeoCollection<Overlay> Overlays { get; }

        /// <summary>Drawn above Overlays.</summary>
        public AdornmentOverlay AdornmentOverlay { get; }

        /// <summary>Drawn on top; receives the left clicks.</summary>
        public TrackInteractiveOverlay TrackOverlay { get; }

        public ZoomLevelSet ZoomLevelSet { get; set; }

        public GeographyUnit MapUnit { get; set; }

        /// <summary>The world rectangle shown; a value set is widened to the control's aspect ratio.</summary>
        public RectangleShape CurrentExtent
        {
            get
            {
                return this._currentExtent;
            }

            set
            {
                this._currentExtent = this.Width > 0 && this.Height > 0
                    ? ExtentHelper.GetDrawingExtent(value, this.Width, this.Height)
                    : value;
            }
        }

        /// <summary>The scale of CurrentExtent; setting it zooms about the centre.</summary>
        public double CurrentScale
        {
            get
            {
                return ExtentHelper.GetScale(this.CurrentExtent, Math.Max(1, this.Width), this.MapUnit);
            }

            set
            {
                this.CurrentExtent = ExtentHelper.ZoomToScale(value, this.CurrentExtent, this.MapUnit, Math.Max(1, this.Width), Math.Max(1, this.Height));
            }
        }

        /// <summary>ZoomIn stops at this scale.</summary>
        public double MinimumScale { get; set; }

        /// <summary>ZoomOut stops at this scale.</summary>
        public double MaximumScale { get; set; }

        public MapResizeMode MapResizeMode { get; set; }

        public DrawingQuality DrawingQuality { get; set; }

        public MapFocusMode MapFocusMode { get; set; }

        public MapThreadingMode ThreadingMode { get; set; }

        public ZoomLevelSnappingMode ZoomLevelSnapping { get; set; }

        public CompositingQuality CompositingQuality { get; set; }

        public SmoothingMode SmoothingMode { get; set; }

        public TextRenderingHint TextRenderingHint { get; set; }

        /// <summary>Shrinks the extent by percentage percent about its centre (not below MinimumScale).</summary>
        public void ZoomIn(int percentage)
        {
            this.ZoomToFactor((100.0 - percentage) / 100.0);
        }

        /// <summary>Enlarges the extent by percentage percent about its centre (not above MaximumScale).</summary>
        public void ZoomOut(int percentage)
        {
            this.ZoomToFactor((100.0 + percentage) / 100.0);
        }

        /// <summary>Moves the view by percentage percent of the extent's height (Up, Down) or width (Left, Right).</summary>
        public void Pan(PanDirection panDirection, int percentage)
        {
            var extent = this.CurrentExtent;
            double dx = 0;
            double dy = 0;
            switch (panDirection)
            {
                case PanDirection.Up:
                    dy = extent.Height * percentage / 100.0;
                    break;
                case PanDirection.Down:
                    dy = -extent.Height * percentage / 100.0;
                    break;
                case PanDirection.Left:
                    dx = -extent.Width * percentage / 100.0;
                    break;
                case PanDirection.Right:
                    dx = extent.Width * percentage / 100.0;
                    break;
            }

            this._currentExtent = Shifted(extent, dx, dy);
        }

        /// <summary>Redraws the map (the stand-in keeps no per-overlay image, so all of it).</summary>
        public void Refresh(Overlay overlay)
        {
            this.Invalidate();
        }

        /// <summary>The feature layer added under key to a LayerOverlay of Overlays, or null.</summary>
        public FeatureLayer FindFeatureLayer(string key)
        {
            foreach (var overlay in this.Overlays.OfType<LayerOverlay>())
            {
                if (overlay.Layers.Contains(key))
                {
                    return overlay.Layers[key] as FeatureLayer;
                }
            }

            return null;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.Width <= 0 || this.Height <= 0)
            {
                return;
            }

            var graphics = e.Graphics;
            graphics.SmoothingMode = this.SmoothingMode;
            graphics.CompositingQuality = this.CompositingQuality;
            graphics.TextRenderingHint = this.TextRenderingHint;
            var extent = ExtentHelper.GetDrawingExtent(this.CurrentExtent, this.Width, this.Height);
            var overlays = this.Overlays.ToList();
            overlays.Add(this.AdornmentOverlay);
            overlays.Add(this.TrackOverlay);
            foreach (var overlay in overlays)
            {
                this.DrawOverlay(overlay, graphics, extent);
            }
        }

        /// <summary>PreserveScale: the centre and the world size of a pixel stay when the control is resized.</summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            if (this.Width > 0 && this.Height > 0)
            {
                var extent = this._currentExtent;
                if (this._lastSize.Width > 0 && this._lastSize.Height > 0)
                {
                    double unitsPerPixel = extent.Width / this._lastSize.Width;
                    this._currentExtent = RectangleShape.FromCenter(extent.CenterX, extent.CenterY,
                                                                    unitsPerPixel * this.Width, unitsPerPixel * this.Height);
                }
                else
                {
                    this._currentExtent = ExtentHelper.GetDrawingExtent(extent, this.Width, this.Height);
                }

                this._lastSize = this.Size;
            }

            base.OnSizeChanged(e);
        }

        /// <summary>
        /// A left button press goes to the track overlay (a polygon vertex, or the end of the polygon); with no
        /// track running it may start a drag.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left || this.Width <= 0 || this.Height <= 0)
            {
                return;
            }

            this._dragged = false;
            this._dragStart = this.TrackOverlay.TrackMode == TrackMode.None ? e.Location : (Point?)null;
            this._dragExtent = this.CurrentExtent;
            var world = ExtentHelper.ToWorldCoordinate(this.CurrentExtent, e.X, e.Y, this.Width, this.Height);
            if (this.TrackOverlay.MouseDown(world.X, world.Y, e.Clicks))
            {
                this.Invalidate();
            }
        }

        /// <summary>A left-button drag with no track running moves the view so the point under the mouse stays under it.</summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (this._dragStart == null || (e.Button & MouseButtons.Left) == 0)
            {
                return;
            }

            int dx = e.X - this._dragStart.Value.X;
            int dy = e.Y - this._dragStart.Value.Y;
            if (!this._dragged && Math.Abs(dx) <= SystemInformation.DragSize.Width / 2 && Math.Abs(dy) <= SystemInformation.DragSize.Height / 2)
            {
                return;
            }

            this._dragged = true;
            double unitsPerPixel = this._dragExtent.Width / this.Width;
            this._currentExtent = Shifted(this._dragExtent, -dx * unitsPerPixel, dy * unitsPerPixel);
            this.Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            this._dragStart = null;
        }

        /// <summary>A left click (not the second of a double click, nor the end of a drag) goes to the track overlay as a map click.</summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left || e.Clicks != 1 || this._dragged || this.Width <= 0 || this.Height <= 0)
            {
                return;
            }

            var world = ExtentHelper.ToWorldCoordinate(this.CurrentExtent, e.X, e.Y, this.Width, this.Height);
            this.TrackOverlay.MouseClick(world.X, world.Y);
        }

        private static RectangleShape Shifted(RectangleShape extent, double dx, double dy)
        {
            return new RectangleShape(extent.UpperLeftPoint.X + dx, extent.UpperLeftPoint.Y + dy,
                                      extent.LowerRightPoint.X + dx, extent.LowerRightPoint.Y + dy);
        }

        private void ZoomToFactor(double factor)
        {
            var extent = this.CurrentExtent;
            var zoomed = RectangleShape.FromCenter(extent.CenterX, extent.CenterY, extent.Width * factor, extent.Height * factor);
            double scale = ExtentHelper.GetScale(zoomed, Math.Max(1, this.Width), this.MapUnit);
            if (scale < this.MinimumScale || scale > this.MaximumScale)
            {
                double limit = Math.Min(Math.Max(scale, this.MinimumScale), this.MaximumScale);
                zoomed = ExtentHelper.ZoomToScale(limit, extent, this.MapUnit, Math.Max(1, this.Width), Math.Max(1, this.Height));
            }

            this._currentExtent = zoomed;
        }

        /// <summary>Draws one overlay under its lock; a failure is written on the map instead of breaking the control.</summary>
        private void DrawOverlay(Overlay overlay, Graphics graphics, RectangleShape extent)
        {
            overlay.Lock.EnterWriteLock();
            try
            {
                overlay.MapUnit = this.MapUnit;
                overlay.Draw(graphics, extent, this.Width, this.Height);
                overlay.Lock.IsDirty = false;
            }
            catch (Exception ex)
            {
                graphics.DrawString(ex.Message, this.Font, Brushes.Red, 5, 5);
            }
            finally
            {
                overlay.Lock.ExitWriteLock();
            }
        }
    }
}
