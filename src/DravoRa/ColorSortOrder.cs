namespace DravoRa
{
    #region ColorSortOrder

    /// <summary>
    /// An enum representing the various custom sort orders.
    /// </summary>
    public enum ColorSortOrder
    {
        /// <summary>
        /// Sort alphabetically A-Z
        /// </summary>
        Name,
        /// <summary>
        /// Sort from darkest to lightest
        /// </summary>
        Brightness,
        /// <summary>
        /// Sort from red to purple/red
        /// </summary>
        Hue,
        /// <summary>
        /// Sort from pastels to vivid colors
        /// </summary>
        Saturation,
        /// <summary>
        /// Has no summary, unlike the orders above.
        /// </summary>
        Distance,
        Unsorted
    }
    #endregion
}
