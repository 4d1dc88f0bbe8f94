using Galdetor.Data;

namespace Galdetor.Model
{
	/// <summary>
	/// Is told when a model of the identifier it registered for changes.
	/// </summary>
	public interface IModelListener
	{
		void OnModelChangeEvent(ModelIdentifier modelIdentifier);
	}
}
