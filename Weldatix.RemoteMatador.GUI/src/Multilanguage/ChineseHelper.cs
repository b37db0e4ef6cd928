using System.Globalization;

namespace Weldatix.RemoteMatador.GUI.Multilanguage
{
    public static class ChineseHelper
    {
        /// <summary>
        /// Writes a count the Chinese way, in units of 10,000 (万) and 100,000,000 (亿) with at most
        /// one decimal: 2,500,000 gives "250万", 123,456,789 gives "1.2亿", 9,999 stays "9999".
        /// </summary>
        public static string BigIntTo10_000base(int value)
        {
            if (System.Math.Abs((long)value) >= 100000000)
                return (value / 1e8).ToString("0.#", CultureInfo.InvariantCulture) + "亿";
            if (System.Math.Abs(value) >= 10000)
                return (value / 1e4).ToString("0.#", CultureInfo.InvariantCulture) + "万";
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
