/*
 * Gives each view a ViewIdentifier keyed by a data type. The fixed views are built directly
 * through the protected constructor. Views of a model come from GetViewIdentifier, which wraps the
 * data type's ModelIdentifier in a ModelViewIdentifier and keeps it in a shared dictionary, so
 * each data type yields one instance.
 */
using System.Collections.Generic;

namespace Galdetor.Data {
	/// <summary>
	/// Names a view. Views of a model are ModelViewIdentifiers; one instance per data type.
	/// </summary>
	public class ViewIdentifier {
		/// <summary>
		/// Declared before the static fields that call GetViewIdentifier, because static fields
		/// initialize in text order; placed after them, it would still be null when AUTO_DETECT and
		/// the others below are built.
		/// </summary>
		private static readonly Dictionary<DataType, ViewIdentifier> modelViews = new Dictionary<DataType, ViewIdentifier>();

		public static readonly ViewIdentifier ABOUT = new ViewIdentifier(DataType.ABOUT);
		public static readonly ViewIdentifier COM = new ViewIdentifier(DataType.COM);
		public static readonly ViewIdentifier GRAPH_AND_DIR = new ViewIdentifier(DataType.GRAPH_AND_DIR);
		public static readonly ViewIdentifier LOGIN = new ViewIdentifier(DataType.LOGIN);
		public static readonly ViewIdentifier READ_ALL_PROGRESS = new ViewIdentifier(DataType.READ_ALL_PROGRESS);
		public static readonly ViewIdentifier RESET_DEVICE = new ViewIdentifier(DataType.RESET_DEVICE);
		public static readonly ViewIdentifier SYSTEM_SETTINGS = new ViewIdentifier(DataType.SYSTEM_SETTINGS);
		public static readonly ViewIdentifier ADDITIONAL_INFO = new ViewIdentifier(DataType.ADDITIONAL_INFO);
		public static readonly ViewIdentifier SAMPLE_CALCULATION = new ViewIdentifier(DataType.SAMPLE);
		public static readonly ViewIdentifier AUTO_DETECT = GetViewIdentifier(DataType.AUTO_DETECT);
		public static readonly ViewIdentifier SERVICE_CODE = GetViewIdentifier(DataType.SERVICE_CODE);
		public static readonly ViewIdentifier DF_DU = GetViewIdentifier(DataType.DF_DU);
		public static readonly ViewIdentifier BOILER_CONFIG_NR = GetViewIdentifier(DataType.BOILER_CONFIG_NR);

		private readonly DataType dataType;

		protected ViewIdentifier(DataType dataType) {
			this.dataType = dataType;
		}

		public DataType DataType {
			get { return dataType; }
		}

		/// <summary>
		/// The view of the model of this data type, the same instance each time; throws for a data
		/// type of no model.
		/// </summary>
		public static ViewIdentifier GetViewIdentifier(DataType dataType) {
			// The lock makes the look-up and the add one step, so two threads asking for the same
			// data type get the same instance and Add never meets a duplicate key.
			lock (modelViews) {
				ViewIdentifier viewIdentifier;
				if (!modelViews.TryGetValue(dataType, out viewIdentifier)) {
					viewIdentifier = new ModelViewIdentifier(ModelIdentifier.GetModelIdentifier(dataType));
					modelViews.Add(dataType, viewIdentifier);
				}
				return viewIdentifier;
			}
		}

		public override string ToString() {
			return dataType.ToString();
		}
	}
}
