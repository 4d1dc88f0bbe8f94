namespace Galdetor.Framework
{
	/// <summary>
	/// Handles the answer of a boiler request.
	/// </summary>
	public delegate void BoilerEventHandler(object sender, BoilerEventArgs e);
}
