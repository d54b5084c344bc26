namespace DravoRa
{
    #region ColorSet

    /// <summary>
    /// An enum representing the color sets.
    /// </summary>
    public enum ColorSet { System, Web, Custom }
    #endregion
}
