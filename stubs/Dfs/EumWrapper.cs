// Stand-in for LANNOLOR.Generic.MikeZero (the maker's MIKE Zero base library, not to be had): unit conversion
// by unit number.
using LANNOLOR.Generic.MikeZero.EUM;

namespace LANNOLOR.Generic.MikeZero
{
    public static class EUMWrapper
    {
        /// <summary>
        /// Converts a value between two length units given by their eumUnit numbers. Returns false,
        /// with the value unchanged, when either unit is not a known length unit.
        /// </summary>
        public static bool eumConvertUnit(int fromUnit, double value, int toUnit, out double result)
        {
            double fromFactor;
            double toFactor;
            if (!eumUtil.MetersPerLengthUnit.TryGetValue(fromUnit, out fromFactor) ||
                !eumUtil.MetersPerLengthUnit.TryGetValue(toUnit, out toFactor))
            {
                result = value;
                return false;
            }

            result = value * fromFactor / toFactor;
            return true;
        }
    }
}
