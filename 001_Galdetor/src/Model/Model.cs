/*
 * Base class of the models that carry a ModelIdentifier, which is set at construction and can be
 * changed later.
 */
using Galdetor.Data;

namespace Galdetor.Model
{
	public class Model
	{
		private ModelIdentifier modelIdentifier;
		public ModelIdentifier ModelIdentifier
		{
			get { return modelIdentifier; }
			set { modelIdentifier = value; }
		}
		
		public Model(ModelIdentifier modelIdentifier)
		{
			this.modelIdentifier = modelIdentifier;
		}
	}
}
