// Stand-in for LANNOLOR.MapSuite.Core.PrjProjection (the maker's ThinkGeo projection, not to be had):
// converts between two coordinate systems given as WKT strings, through ProjNET.
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.MapSuite.Core
{
    /// <summary>
    /// A projection between the internal (feature) and the external (raster or map) coordinate
    /// system, each given as a WKT string.
    /// </summary>
    public class PrjProjection : ThinkGeo.MapSuite.Core.Projection
    {
        private string _internalProjectionParametersString;
        private string _externalProjectionParametersString;
        private MathTransform _toExternal;
        private MathTransform _toInternal;

        public PrjProjection()
        {
        }

        public PrjProjection(string internalProjectionParametersString, string externalProjectionParametersString)
        {
            this._internalProjectionParametersString = internalProjectionParametersString;
            this._externalProjectionParametersString = externalProjectionParametersString;
        }

        /// <summary>WKT of the feature side.</summary>
        public string InternalProjectionParametersString
        {
            get { return this._internalProjectionParametersString; }
            set
            {
                this._internalProjectionParametersString = value;
                this._toExternal = null;
                this._toInternal = null;
            }
        }

        /// <summary>WKT of the raster (map) side.</summary>
        public string ExternalProjectionParametersString
        {
            get { return this._externalProjectionParametersString; }
            set
            {
                this._externalProjectionParametersString = value;
                this._toExternal = null;
                this._toInternal = null;
            }
        }

        /// <summary>WKT of WGS 84 geographic longitude/latitude in decimal degrees, the map system of a geographic raster.</summary>
        public static string GetGoogleMapParametersString()
        {
            return GeographicCoordinateSystem.WGS84.WKT;
        }

        public override Vertex ConvertToExternalProjection(double x, double y)
        {
            this.CreateTransforms();
            double[] p = this._toExternal.Transform(new[] { x, y });
            return new Vertex(p[0], p[1]);
        }

        public override Vertex ConvertToInternalProjection(double x, double y)
        {
            this.CreateTransforms();
            double[] p = this._toInternal.Transform(new[] { x, y });
            return new Vertex(p[0], p[1]);
        }

        protected override void OpenCore()
        {
            this.CreateTransforms();
        }

        /// <summary>Builds both transforms from the two WKT strings, unless already built.</summary>
        private void CreateTransforms()
        {
            if (this._toExternal != null)
            {
                return;
            }

            var csFactory = new CoordinateSystemFactory();
            var internalCs = csFactory.CreateFromWkt(this._internalProjectionParametersString);
            var externalCs = csFactory.CreateFromWkt(this._externalProjectionParametersString);
            var transformFactory = new CoordinateTransformationFactory();
            this._toInternal = transformFactory.CreateFromCoordinateSystems(externalCs, internalCs).MathTransform;
            this._toExternal = transformFactory.CreateFromCoordinateSystems(internalCs, externalCs).MathTransform;
        }
    }
}
