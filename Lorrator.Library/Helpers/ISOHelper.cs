namespace Lorrator.Library.Helpers
{
    public static class ISOHelper
    {
        /// <summary>
        /// Upper limit of each ISO 4406:1999 scale number, for particles per 100 ml; the number is
        /// the index of the first limit that the count does not exceed.
        /// </summary>
        private static readonly double[] UpperLimits =
        {
            1, 2, 4, 8, 16, 32, 64, 130, 250, 500,
            1000, 2000, 4000, 8000, 16000, 32000, 64000, 130000, 250000, 500000,
            1000000, 2000000, 4000000, 8000000, 16000000, 32000000, 64000000, 130000000
        };

        /// <summary>
        /// ISO 4406:1999 scale number of a count per 100 ml; above the last limit it is 28.
        /// </summary>
        public static int ISO(double count)
        {
            int code = 0;
            while (code < UpperLimits.Length && count > UpperLimits[code])
            {
                code++;
            }
            return code;
        }
    }
}
