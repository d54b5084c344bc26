namespace DravoRa {
	// Signature used to identify events as being a color event
/// <summary>
/// Color System Changed
/// </summary>
	public delegate void ColorChangedEventHandler(object sender, ColorChangedEventArgs e);

	/// <summary>
	/// The argument of ColorChangedEventHandler.
	/// </summary>
	public class ColorChangedEventArgs : System.EventArgs
	{
	}
}
