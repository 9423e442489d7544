// Stand-in for ThinkGeo.MapSuite.Core (ThinkGeo MapSuite, not to be had): a feature is a shape with an id and
// column values. It holds its geometry as a NetTopologySuite geometry.
using System;
using System.Collections.Generic;
using NetTopologySuite.IO;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace ThinkGeo.MapSuite.Core
{
    /// <summary>A shape with an id and string column values.</summary>
    public class Feature
    {
        /// <summary>From a shape; the id is a new GUID.</summary>
        public Feature(BaseShape baseShape)
            : this(baseShape.ToGeometry(), Guid.NewGuid().ToString(), new Dictionary<string, string>())
        {
        }

        /// <summary>From the well-known binary of a shape and an id.</summary>
        public Feature(byte[] wellKnownBinary, string id)
            : this(new WKBReader().Read(wellKnownBinary), id, new Dictionary<string, string>())
        {
        }

        internal Feature(NtsGeometry geometry, string id, Dictionary<string, string> columnValues)
        {
            this.Geometry = geometry;
            this.Id = id;
            this.ColumnValues = columnValues;
        }

        public string Id { get; set; }

        public Dictionary<string, string> ColumnValues { get; }

        internal NtsGeometry Geometry { get; }

        /// <summary>A new shape of the feature's kind (PointShape, LineShape, PolygonShape, MultipolygonShape).</summary>
        public BaseShape GetShape()
        {
            return BaseShape.FromGeometry(this.Geometry);
        }
    }
}
