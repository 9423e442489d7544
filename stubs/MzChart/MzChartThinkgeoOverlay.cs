// Stand-in for LANNOLOR.Generic.MikeZero.MzChart.Thinkgeo (the maker's chart-to-map bridge, not to be had): a
// map overlay drawing a chart's grid layer in grey shades.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Generic.MikeZero.MzChart.Thinkgeo
{
    /// <summary>
    /// Draws one grid layer of a chart: each defined cell in a grey from dark (lowest value) to light
    /// (highest), undefined cells left clear, the grid placed and rotated as the layer says. Each
    /// canvas pixel takes the cell under its centre, so a draw costs one step per pixel on screen,
    /// whatever the grid's size.
    /// </summary>
    public class MzChartThinkgeoOverlay : Overlay
    {
        private const int c_darkest = 40;
        private const int c_lightest = 240;

        private readonly MzChartWrapper _chart;
        private readonly int _layerId;
        private bool _rangeKnown;
        private float _min;
        private float _max;

        /// <summary>The last argument is accepted as the callers pass it (0); it has no meaning here.</summary>
        public MzChartThinkgeoOverlay(MzChartWrapper chart, int layerId, int flag)
        {
            this._chart = chart;
            this._layerId = layerId;
        }

        public override void Draw(Graphics graphics, RectangleShape extent, int width, int height)
        {
            var layer = this._chart.GetLayer(this._layerId);
            if (layer == null || layer.Nx <= 0 || layer.Ny <= 0 || width <= 0 || height <= 0 ||
                extent.Width <= 0 || extent.Height <= 0)
            {
                return;
            }

            if (!this._rangeKnown)
            {
                this.FindRange(layer);
            }

            int nx = layer.Nx;
            int ny = layer.Ny;
            float[] values = layer.Values;
            double scale = this._max > this._min ? (c_lightest - c_darkest) / ((double)this._max - this._min) : 0.0;
            int midGrey = (c_darkest + c_lightest) / 2;

            // Map offset (x, y) from the grid's corner to cell units: u = (x cos + y sin) / dx,
            // v = (-x sin + y cos) / dy; along a canvas row both change by a fixed step per pixel.
            double r = layer.Rotation * Math.PI / 180.0;
            double cos = Math.Cos(r);
            double sin = Math.Sin(r);
            double pixelWidth = extent.Width / width;
            double pixelHeight = extent.Height / height;
            double stepU = pixelWidth * cos / layer.Dx;
            double stepV = -pixelWidth * sin / layer.Dy;

            using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppPArgb))
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
                try
                {
                    var row = new int[width];
                    for (int py = 0; py < height; py++)
                    {
                        double x = extent.UpperLeftPoint.X + 0.5 * pixelWidth - layer.X0;
                        double y = extent.UpperLeftPoint.Y - (py + 0.5) * pixelHeight - layer.Y0;
                        double u = (x * cos + y * sin) / layer.Dx;
                        double v = (-x * sin + y * cos) / layer.Dy;
                        for (int px = 0; px < width; px++, u += stepU, v += stepV)
                        {
                            row[px] = 0;
                            if (u < 0 || v < 0 || u >= nx || v >= ny)
                            {
                                continue;
                            }

                            float value = values[(int)u + (int)v * nx];
                            if (value == layer.DelVal || float.IsNaN(value))
                            {
                                continue;
                            }

                            int grey = scale > 0 ? c_darkest + (int)((value - this._min) * scale) : midGrey;
                            row[px] = unchecked((int)0xFF000000) | (grey << 16) | (grey << 8) | grey;
                        }

                        Marshal.Copy(row, 0, data.Scan0 + py * data.Stride, width);
                    }
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }

                graphics.DrawImage(bitmap, new Rectangle(0, 0, width, height));
            }
        }

        /// <summary>The smallest and largest defined values of the layer.</summary>
        private void FindRange(OrthoRotatedGridLayer layer)
        {
            this._min = float.MaxValue;
            this._max = float.MinValue;
            foreach (float value in layer.Values)
            {
                if (value != layer.DelVal && !float.IsNaN(value))
                {
                    this._min = Math.Min(this._min, value);
                    this._max = Math.Max(this._max, value);
                }
            }

            this._rangeKnown = true;
        }
    }
}
