namespace DravoRa
{
	/// <summary>
	/// An enum representating the current RGB axis.
	/// </summary>
	public enum ZAxis { red, blue, green }
}
