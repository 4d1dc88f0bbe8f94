/*
 * Ties a view to one model; the constructor passes that model's data type to the base, so a null
 * model throws there.
 */
namespace Galdetor.Data {
	/// <summary>
	/// The view of one model.
	/// </summary>
	public class ModelViewIdentifier : ViewIdentifier {
		private readonly ModelIdentifier modelIdentifier;

		internal ModelViewIdentifier(ModelIdentifier modelIdentifier)
			: base(modelIdentifier.DataType) {
			this.modelIdentifier = modelIdentifier;
		}

		public ModelIdentifier ModelIdentifier {
			get { return modelIdentifier; }
		}
	}
}
