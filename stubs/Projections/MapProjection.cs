// Stand-in for LANNOLOR.Projections (the maker's projection library, not to be had): coordinate systems
// given as WKT strings, read through ProjNET.
using System;
using ProjNet.CoordinateSystems;

namespace LANNOLOR.Projections
{
    /// <summary>Questions about coordinate systems given as WKT strings.</summary>
    public static class MapProjection
    {
        /// <summary>True when the string is a WKT geographic or projected coordinate system.</summary>
        public static bool IsGeoreferenced(string wkt)
        {
            var cs = MapProjection.TryParse(wkt);
            return cs is GeographicCoordinateSystem || cs is ProjectedCoordinateSystem;
        }

        /// <summary>
        /// True when both strings describe the same coordinate system (equal parameters, whatever
        /// the names and layout); strings that are no WKT are compared as text.
        /// </summary>
        public static bool AreIdentical(string wkt1, string wkt2)
        {
            var cs1 = MapProjection.TryParse(wkt1);
            var cs2 = MapProjection.TryParse(wkt2);
            if (cs1 == null || cs2 == null)
            {
                return string.Equals((wkt1 ?? "").Trim(), (wkt2 ?? "").Trim(), StringComparison.Ordinal);
            }

            return cs1.EqualParams(cs2);
        }

        /// <summary>The coordinate system of a WKT string, or null when it is none.</summary>
        internal static CoordinateSystem TryParse(string wkt)
        {
            if (string.IsNullOrWhiteSpace(wkt))
            {
                return null;
            }

            try
            {
                return new CoordinateSystemFactory().CreateFromWkt(wkt);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
