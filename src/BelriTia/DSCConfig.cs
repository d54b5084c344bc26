namespace BelriTia
{
    /// <summary>
    /// The DSC settings that a FrameFileInfo is initialised with; null when there are none.
    /// </summary>
    public class DSCConfig
    {
    }
}
