using System.Globalization;

namespace idleemoji
{
    public static class Extensions
    {
        private static readonly string[] _suffixes = { "", "K", "M", "B", "T" };

        /// <summary>
        /// Short form for the panels: 950, 1.5K, 2.3M, with one decimal at most.
        /// </summary>
        public static string ToStringShorten(this double value)
        {
            int i = 0;
            while (System.Math.Abs(value) >= 1000 && i < _suffixes.Length - 1)
            {
                value /= 1000;
                i++;
            }
            return value.ToString("0.#", CultureInfo.InvariantCulture) + _suffixes[i];
        }
    }
}
