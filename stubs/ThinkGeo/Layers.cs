// Stand-in for ThinkGeo.MapSuite.Core (ThinkGeo MapSuite, not to be had): layers. A feature layer draws its
// source's features with the styles of its zoom level 1; the scale line adornment draws a scale bar.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace ThinkGeo.MapSuite.Core
{
    /// <summary>Items in insertion order, each under a key.</summary>
    public class GeoCollection<T> : IEnumerable<T>
    {
        private readonly List<KeyValuePair<string, T>> _items = new List<KeyValuePair<string, T>>();

        public T this[string key]
        {
            get
            {
                int index = this._items.FindIndex(i => i.Key == key);
                if (index < 0)
                {
                    throw new KeyNotFoundException("No item with the key '" + key + "'.");
                }

                return this._items[index].Value;
            }
        }

        public void Add(string key, T item)
        {
            if (this.Contains(key))
            {
                throw new ArgumentException("An item with the key '" + key + "' already exists.");
            }

            this._items.Add(new KeyValuePair<string, T>(key, item));
        }

        public bool Contains(string key)
        {
            return this._items.Any(i => i.Key == key);
        }

        public void Clear()
        {
            this._items.Clear();
        }

        /// <summary>Moves item first, so it is drawn below the others.</summary>
        public void MoveToBottom(T item)
        {
            int index = this._items.FindIndex(i => EqualityComparer<T>.Default.Equals(i.Value, item));
            if (index > 0)
            {
                var entry = this._items[index];
                this._items.RemoveAt(index);
                this._items.Insert(0, entry);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this._items.Select(i => i.Value).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>Base of everything an overlay holds and draws.</summary>
    public abstract class Layer
    {
        internal abstract void Draw(Graphics graphics, ScreenTransform transform, GeographyUnit mapUnit);
    }

    /// <summary>A layer drawing the features of a feature source.</summary>
    public class FeatureLayer : Layer
    {
        public FeatureLayer()
        {
            this.ZoomLevelSet = new ZoomLevelSet();
        }

        public FeatureSource FeatureSource { get; protected set; }

        public ZoomLevelSet ZoomLevelSet { get; set; }

        public bool IsOpen => this.FeatureSource != null && this.FeatureSource.IsOpen;

        public void Open()
        {
            this.FeatureSource.Open();
        }

        public void Close()
        {
            this.FeatureSource.Close();
        }

        /// <summary>Draws the features that reach into the extent with the styles of zoom level 1.</summary>
        internal override void Draw(Graphics graphics, ScreenTransform transform, GeographyUnit mapUnit)
        {
            if (this.FeatureSource == null)
            {
                return;
            }

            if (!this.IsOpen)
            {
                this.Open();
            }

            var styles = this.ZoomLevelSet.ZoomLevel01.GetStyles().ToList();
            var view = transform.Extent.ToGeometry().EnvelopeInternal;
            foreach (var feature in this.FeatureSource.GetExternalFeatures(null).ToList())
            {
                if (feature.Geometry.IsEmpty || !view.Intersects(feature.Geometry.EnvelopeInternal))
                {
                    continue;
                }

                foreach (var style in styles)
                {
                    style.Draw(feature.Geometry, graphics, transform);
                }
            }
        }
    }

    /// <summary>A feature layer over features kept in memory.</summary>
    public class InMemoryFeatureLayer : FeatureLayer
    {
        public InMemoryFeatureLayer()
        {
            this.FeatureSource = new InMemoryFeatureSource();
        }

        public Collection<Feature> InternalFeatures => ((InMemoryFeatureSource)this.FeatureSource).InternalFeatures;
    }

    /// <summary>A feature layer over an ESRI shapefile (.shp with its .shx and .dbf).</summary>
    public class ShapeFileFeatureLayer : FeatureLayer
    {
        public ShapeFileFeatureLayer(string shapePathFileName)
        {
            this.FeatureSource = new ShapeFileFeatureSource(shapePathFileName);
        }

        /// <summary>Carried only: the stand-in reads every record and needs no spatial index file.</summary>
        public bool RequireIndex { get; set; } = true;
    }

    /// <summary>A scale bar in the lower left corner, with a round length in m or km.</summary>
    public class ScaleLineAdornmentLayer : Layer
    {
        private const int MaxBarPixels = 120;

        internal override void Draw(Graphics graphics, ScreenTransform transform, GeographyUnit mapUnit)
        {
            double metersPerPixel = transform.Extent.Width / transform.Width * ExtentHelper.GetMetersPerUnit(mapUnit);
            if (mapUnit == GeographyUnit.DecimalDegree)
            {
                metersPerPixel *= Math.Cos(transform.Extent.CenterY * Math.PI / 180);
            }

            if (!(metersPerPixel > 0) || double.IsInfinity(metersPerPixel))
            {
                return;
            }

            // The longest length of 1, 2 or 5 times a power of ten that fits in the bar.
            double maxMeters = metersPerPixel * MaxBarPixels;
            double power = Math.Pow(10, Math.Floor(Math.Log10(maxMeters)));
            double meters = new[] { 5, 2, 1 }.Select(f => f * power).First(m => m <= maxMeters);
            float barPixels = (float)(meters / metersPerPixel);

            float left = 10;
            float bottom = transform.Height - 10;
            string text = meters >= 1000 ? (meters / 1000).ToString("0.###") + " km" : meters.ToString("0.###") + " m";
            using (var pen = new Pen(Color.Black, 2))
            using (var font = new Font(FontFamily.GenericSansSerif, 8))
            {
                graphics.DrawLine(pen, left, bottom, left + barPixels, bottom);
                graphics.DrawLine(pen, left, bottom - 5, left, bottom);
                graphics.DrawLine(pen, left + barPixels, bottom - 5, left + barPixels, bottom);
                graphics.DrawString(text, font, Brushes.Black, left + 2, bottom - 18);
            }
        }
    }
}
