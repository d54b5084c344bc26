namespace MiscUtil
{
    /// <summary>
    /// This interface is used by Operator to perform actual operations for
    /// any given type.
    /// </summary>
    /// <typeparam name="T">The type with which to perform operations.</typeparam>
    internal interface INullOp<T>
    {
        /// <summary>
        /// Finds out whether the given value is non-null.
        /// </summary>
        /// <remarks>For numeric operations, this always returns true, but for other
        /// types, the value is tested for nullity</remarks>
        /// <param name="value">The value to test</param>
        /// <returns>True if the value is non-null, false otherwise.</returns>
        bool HasValue(T value);

        /// <summary>
        /// Adds the value to the given accumulator, ignoring it if the value is null.
        /// </summary>
        /// <param name="accumulator">The accumulator to add to. Cannot be null.</param>
        /// <param name="value">The value to add or ignore</param>
        /// <returns>True if the value is non-null, false otherwise.</returns>
        bool AddIfNotNull(ref T accumulator, T value);
    }
}
