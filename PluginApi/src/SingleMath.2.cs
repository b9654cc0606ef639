namespace Zalbevan
{
    using System;

    /// <summary>
    /// Each method computes in Double and narrows the result to Single, keeping about seven
    /// significant digits. Arguments are in radians.
    /// </summary>
    public static class SingleMath
    {
        /// <summary>
        /// Single version of Math.Sin.
        /// </summary>
        /// <param name="value">Value to get sine of.</param>
        /// <returns>The sine of value.</returns>
        public static Single Sin(Double value) => (Single)Math.Sin(value);

        /// <summary>
        /// Single version of Math.Cos.
        /// </summary>
        /// <param name="value">Value to get cosine of.</param>
        /// <returns>The cosine of value.</returns>
        public static Single Cos(Double value) => (Single)Math.Cos(value);

        /// <summary>
        /// Single version of Math.Tan.
        /// </summary>
        /// <param name="value">Value to get tangent of.</param>
        /// <returns>The tangent of value.</returns>
        public static Single Tan(Double value) => (Single)Math.Tan(value);
    }
}
