// Stand-in for LANNOLOR.Generic.MikeZero.MzFC (the maker's MIKE Zero projection controls, not to be had): the
// name a WKT coordinate system carries.
using System.Text.RegularExpressions;

namespace LANNOLOR.Generic.MikeZero.MzFC
{
    public static class MzPRJParser
    {
        private static readonly Regex _nameRegex = new Regex("^\\s*[A-Za-z_]+\\s*\\[\\s*\"([^\"]*)\"");

        /// <summary>
        /// The name of a WKT string, e.g. "WGS 84 / UTM zone 32N" for PROJCS["WGS 84 / UTM zone 32N",...];
        /// any other string is returned as it is.
        /// </summary>
        public static string ShortName(string wkt)
        {
            if (wkt == null)
            {
                return null;
            }

            var match = _nameRegex.Match(wkt);
            return match.Success ? match.Groups[1].Value : wkt;
        }
    }
}
