namespace BelriTia
{
    /// <summary>
    /// A DSC-compressed image attached to a FrameData; null for a plain frame.
    /// </summary>
    public class DSCImage
    {
    }
}
