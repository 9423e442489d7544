// Stand-in for ThinkGeo.MapSuite.Core (ThinkGeo MapSuite, not to be had): feature sources. A subclass only hands
// out all its features; queries are computed here on them (through NetTopologySuite), after the source's
// projection, when set, has converted them to the map's system.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace ThinkGeo.MapSuite.Core
{
    /// <summary>How a query shape relates to the features returned.</summary>
    public enum QueryType
    {
        /// <summary>Features that contain the query shape.</summary>
        Contains
    }

    /// <summary>Base of all feature sources.</summary>
    public abstract class FeatureSource
    {
        /// <summary>Converts the features (internal system) to the map's system (external) when set.</summary>
        public Projection Projection { get; set; }

        public bool IsOpen { get; private set; }

        /// <summary>Opens the source and its projection, if that is not open yet.</summary>
        public void Open()
        {
            if (this.Projection != null && !this.Projection.IsOpen)
            {
                this.Projection.Open();
            }

            this.IsOpen = true;
        }

        public void Close()
        {
            this.IsOpen = false;
        }

        /// <summary>The features whose shape relates to targetShape as queryType says (in the map's system).</summary>
        public Collection<Feature> SpatialQuery(BaseShape targetShape, QueryType queryType, IEnumerable<string> returningColumnNames)
        {
            var target = targetShape.ToGeometry();
            var result = new Collection<Feature>();
            foreach (var feature in this.GetExternalFeatures(returningColumnNames))
            {
                if (queryType == QueryType.Contains && feature.Geometry.Contains(target))
                {
                    result.Add(feature);
                }
            }

            return result;
        }

        /// <summary>
        /// The features within distance (in distanceUnit) of targetShape, nearest first. unitOfData is the unit of
        /// the map's coordinates.
        /// </summary>
        public Collection<Feature> GetFeaturesWithinDistanceOf(BaseShape targetShape, GeographyUnit unitOfData, DistanceUnit distanceUnit, double distance, IEnumerable<string> returningColumnNames)
        {
            var target = targetShape.ToGeometry();
            double limit = distance * ExtentHelper.GetMetersPerDistanceUnit(distanceUnit) / ExtentHelper.GetMetersPerUnit(unitOfData);
            var found = this.GetExternalFeatures(returningColumnNames)
                .Where(f => !f.Geometry.IsEmpty && f.Geometry.IsWithinDistance(target, limit))
                .OrderBy(f => f.Geometry.Distance(target));
            return new Collection<Feature>(found.ToList());
        }

        /// <summary>All features, in the map's system.</summary>
        internal Collection<Feature> GetExternalFeatures(IEnumerable<string> columnNames)
        {
            var features = this.GetAllFeaturesCore(columnNames ?? new string[0]);
            if (this.Projection == null)
            {
                return features;
            }

            if (!this.Projection.IsOpen)
            {
                this.Projection.Open();
            }

            var converted = new Collection<Feature>();
            foreach (var feature in features)
            {
                NtsGeometry geometry = BaseShape.ConvertGeometry(feature.Geometry, this.Projection.ConvertToExternalProjection);
                converted.Add(new Feature(geometry, feature.Id, feature.ColumnValues));
            }

            return converted;
        }

        protected abstract Collection<Feature> GetAllFeaturesCore(IEnumerable<string> columnNames);

        protected abstract int GetCountCore();
    }

    /// <summary>A source over a collection of features kept in memory.</summary>
    public class InMemoryFeatureSource : FeatureSource
    {
        public InMemoryFeatureSource()
        {
            this.InternalFeatures = new Collection<Feature>();
        }

        public Collection<Feature> InternalFeatures { get; }

        protected override Collection<Feature> GetAllFeaturesCore(IEnumerable<string> columnNames)
        {
            return this.InternalFeatures;
        }

        protected override int GetCountCore()
        {
            return this.InternalFeatures.Count;
        }
    }

    /// <summary>A source over the records of an ESRI shapefile, read through NetTopologySuite.IO.Esri.Shapefile.</summary>
    public class ShapeFileFeatureSource : FeatureSource
    {
        private Collection<Feature> _features;

        public ShapeFileFeatureSource(string shapePathFileName)
        {
            this.ShapePathFileName = shapePathFileName;
        }

        public string ShapePathFileName { get; }

        /// <summary>Reads the file on first use; ids are the record numbers from 1, columns the dbf attributes.</summary>
        protected override Collection<Feature> GetAllFeaturesCore(IEnumerable<string> columnNames)
        {
            if (this._features == null)
            {
                var features = new Collection<Feature>();
                int recordNo = 1;
                foreach (var record in NetTopologySuite.IO.Esri.Shapefile.ReadAllFeatures(this.ShapePathFileName))
                {
                    var columns = new Dictionary<string, string>();
                    if (record.Attributes != null)
                    {
                        foreach (var name in record.Attributes.GetNames())
                        {
                            columns[name] = Convert.ToString(record.Attributes[name], System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }

                    if (record.Geometry != null)
                    {
                        features.Add(new Feature(record.Geometry, recordNo.ToString(), columns));
                    }

                    recordNo++;
                }

                this._features = features;
            }

            return this._features;
        }

        protected override int GetCountCore()
        {
            return this.GetAllFeaturesCore(null).Count;
        }
    }
}
