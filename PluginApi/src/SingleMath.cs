/*
 * Computes sine, cosine and tangent in double precision through Math and narrows each result to
 * Single for float-based callers.
 */
using System;

namespace Zalbevan
{
    // See discussion at https://stackoverflow.com/questions/2403620/single-point-precision-and-math-operations-in-c-sharp#linksearchtop
    public static class SingleMath
    {
        public static Single Sin(Double value) => (Single)Math.Sin(value);
        public static Single Cos(Double value) => (Single)Math.Cos(value);
        public static Single Tan(Double value) => (Single)Math.Tan(value);
    }
}
