// Stand-in for LANNOLOR.Generic.MikeZero.EUM (the maker's engineering unit library, not to be had): the item
// types and units the dfs stand-in stores, and conversion of length units to meters.
using System.Collections.Generic;

namespace LANNOLOR.Generic.MikeZero.EUM
{
    /// <summary>What an item's values are.</summary>
    public enum eumItem
    {
        eumIBathymetry = 100001
    }

    /// <summary>Units, with the numbers the callers rely on (1000 is meter).</summary>
    public enum eumUnit
    {
        eumUmeter = 1000,
        eumUkilometer = 1001,
        eumUfeet = 1014,
        eumUsec = 1400
    }

    /// <summary>An item type with its unit.</summary>
    public class eumQuantity
    {
        private eumQuantity(eumItem item, eumUnit unit)
        {
            this.Item = item;
            this.Unit = unit;
        }

        public eumItem Item { get; }

        public eumUnit Unit { get; }

        public static eumQuantity Create(eumItem item, eumUnit unit)
        {
            return new eumQuantity(item, unit);
        }
    }

    /// <summary>Conversion of values to the base unit of their quantity.</summary>
    public static class eumUtil
    {
        /// <summary>Meters per unit of each length unit.</summary>
        internal static readonly Dictionary<int, double> MetersPerLengthUnit = new Dictionary<int, double>
        {
            { (int)eumUnit.eumUmeter, 1.0 },
            { (int)eumUnit.eumUkilometer, 1000.0 },
            { (int)eumUnit.eumUfeet, 0.3048 }
        };

        /// <summary>
        /// The value in the base unit of the quantity: meters for a length unit; a value in any
        /// other unit is its own base.
        /// </summary>
        public static double ConvertToBase(eumQuantity quantity, float value)
        {
            double factor;
            if (eumUtil.MetersPerLengthUnit.TryGetValue((int)quantity.Unit, out factor))
            {
                return value * factor;
            }

            return value;
        }
    }
}
