/*
 * Decimal rounding that sends exact midpoints away from zero, unlike the default
 * System.Math.Round, which rounds them to even, plus an integer power-of-ten helper it uses.
 */
namespace torrirex.utils
{
    public class math
    {
        public static decimal Round(decimal value, int digits)
        {
            if (value == 0)
                return System.Math.Round(value, digits);

            decimal power = Pow10Int(digits);
            decimal abs = System.Math.Abs(value*power);

            // Example: 0.125 with digits 2 gives abs 12.5, a midpoint, so the result is Round(13,
            // 2) / 100 = 0.13. The default would give 0.12. For -2.5 with digits 0 the result is
            // -3.
            if (((abs)%1) == 0.5m)
            {
                return System.Math.Round(
                           (abs + 0.5m)*System.Math.Sign(value),
                           digits)/power;
            }
            else
            {
                // Values that are not exact midpoints round the same either way, so the default is
                // used.
                return System.Math.Round(value, digits);
            }
        }

        /// <summary>
        /// returns 10^digits, relying that "digits" is integer
        /// </summary>
        /// <param name="digits">power to raise to</param>
        /// <returns>10^digits</returns>
        public static decimal Pow10Int(int digits)
        {
            // Negative digits divide instead: Pow10Int(-2) gives 0.01 and Pow10Int(0) gives 1.
            decimal res = 1;
            if (digits > 0)
                for (int i = 0; i < digits; i++)
                {
                    res = res*10;
                }
            else if (digits < 0)
                for (int i = 0; i > digits; i--)
                {
                    res = res/10;
                }
            return res;
        }
    }
}
