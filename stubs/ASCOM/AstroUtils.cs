// Stands in for the ASCOM Platform: the astronomy helper the driver uses to wrap angles.
using System;

namespace ASCOM.Astrometry.AstroUtils
{
    public class AstroUtils : IDisposable
    {
        /// <summary>
        /// Wraps value into the range from lowerBound to upperBound; the flags say whether each
        /// bound itself belongs to the range.
        /// </summary>
        public double Range(double value, double lowerBound, bool lowerEqual, double upperBound, bool upperEqual)
        {
            double span = upperBound - lowerBound;
            value = lowerBound + ((value - lowerBound) % span + span) % span;
            if (value == lowerBound && !lowerEqual && upperEqual)
                value = upperBound;
            return value;
        }

        public void Dispose() { }
    }
}
