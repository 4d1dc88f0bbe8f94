/*
 * Defines the model kinds as static instances, each pairing a name with a DataType, and registers
 * every instance in one shared list as the type initializes. Both GetModelIdentifier lookups scan
 * that list and throw when nothing matches. Equals and GetHashCode look at the name alone, so
 * subclass instances that carry extra settings compare like plain ones.
 */
using System;
using System.Collections.Generic;

namespace Galdetor.Data {
	/// <summary>
	/// Names a kind of model. The kinds are the static instances below; two identifiers are equal
	/// when their names are (case-insensitive).
	/// </summary>
	public class ModelIdentifier {
		/// <summary>
		/// Declared before the instances so it exists when their constructors add to it; static
		/// fields initialize in text order, and moving it below them would make the first
		/// constructor fail on a null list.
		/// </summary>
		private static readonly List<ModelIdentifier> all = new List<ModelIdentifier>();

		public static readonly ModelIdentifier APPLICATION = new ModelIdentifier("application", DataType.APPLICATION_SETTINGS);
		public static readonly ModelIdentifier PARAMETER = new ModelIdentifier("parameter", DataType.PARAMETER);
		public static readonly ModelIdentifier COUNTER = new ModelIdentifier("counter", DataType.COUNTER);
		public static readonly ModelIdentifier ERROR = new ModelIdentifier("error", DataType.ERROR);
		public static readonly ModelIdentifier FAILURE = new ModelIdentifier("failure", DataType.FAILURE);
		public static readonly ModelIdentifier IDENTIFICATION = new ModelIdentifier("identification", DataType.IDENTIFICATION);
		public static readonly ModelIdentifier DISCOVER = new ModelIdentifier("discover", DataType.DISCOVER_BOILER);
		public static readonly ModelIdentifier SAMPLE = new ModelIdentifier("sample", DataType.SAMPLE);
		/// <summary>
		/// An EepromModelIdentifier held as one shared instance, so StartIndex, Length and Device
		/// set on it through a cast stay set for every later user of EPROM.
		/// </summary>
		public static readonly ModelIdentifier EPROM = new EepromModelIdentifier("eeprom", DataType.EEPROM);
		public static readonly ModelIdentifier DF_DU = new ModelIdentifier("df.du", DataType.DF_DU);
		public static readonly ModelIdentifier BOILER_CONFIG_NR = new ModelIdentifier("configuration.nr", DataType.BOILER_CONFIG_NR);
		public static readonly ModelIdentifier SERVICE_CODE = new ModelIdentifier("service.code", DataType.SERVICE_CODE);
		public static readonly ModelIdentifier AUTO_DETECT = new ModelIdentifier("auto.detect", DataType.AUTO_DETECT);
		public static readonly ModelIdentifier RESET_DEVICE = new ModelIdentifier("reset.device", DataType.RESET_DEVICE);
		public static readonly ModelIdentifier EVENTS = new ModelIdentifier("events", DataType.EVENTS);
		public static readonly ModelIdentifier MESSAGE = new ModelIdentifier("message", DataType.MESSAGE);
		/// <summary>
		/// A ModelTimeIdentifier; like EPROM, its Time is mutable state on a single shared
		/// instance.
		/// </summary>
		public static readonly ModelIdentifier BOILER_STATE = new ModelTimeIdentifier("boiler.state", DataType.STATUS);
		public static readonly ModelIdentifier SAMPLEVIEW = new ModelIdentifier("sampleview", DataType.SAMPLEVIEW);
		public static readonly ModelIdentifier STATUSREPORT = new ModelIdentifier("statusreport", DataType.STATUSREPORT);

		private readonly string name;
		private readonly DataType dataType;

		protected ModelIdentifier(string name, DataType dataType) {
			this.name = name;
			this.dataType = dataType;
			all.Add(this);
		}

		public string Name {
			get { return name; }
		}

		public DataType DataType {
			get { return dataType; }
		}

		public bool EqualsName(string otherName) {
			return String.Equals(name, otherName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The model identifier of a data type; throws for data types that name no model (views).
		/// </summary>
		public static ModelIdentifier GetModelIdentifier(DataType dataType) {
			// The static instances all have distinct data types, so at most one of them matches
			// and their order in the list does not decide the result.
			foreach (ModelIdentifier modelIdentifier in all) {
				if (modelIdentifier.dataType == dataType) {
					return modelIdentifier;
				}
			}
			throw new ArgumentException("No model identifier for data type " + dataType);
		}

		/// <summary>
		/// The model identifier of a name, as written in files; throws for an unknown name.
		/// </summary>
		public static ModelIdentifier GetModelIdentifier(string name) {
			foreach (ModelIdentifier modelIdentifier in all) {
				// Case-insensitive, so "SAMPLE" finds SAMPLE; a null name matches nothing and ends
				// in the ArgumentException.
				if (modelIdentifier.EqualsName(name)) {
					return modelIdentifier;
				}
			}
			throw new ArgumentException("No model identifier named " + name);
		}

		public override bool Equals(object obj) {
			ModelIdentifier other = obj as ModelIdentifier;
			// The subclass and the DataType are ignored, so an EepromModelIdentifier named
			// "eeprom" equals any other identifier of that name.
			return null != other && EqualsName(other.name);
		}

		public override int GetHashCode() {
			// Lowercased so that names differing only in case, like "Sample" and "sample", hash
			// alike, as Equals needs.
			return name.ToLowerInvariant().GetHashCode();
		}

		public override string ToString() {
			return name;
		}
	}
}
