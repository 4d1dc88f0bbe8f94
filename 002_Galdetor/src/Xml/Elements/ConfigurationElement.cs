/*
 * Maps one config entry of a configurations file to its XML attributes and child elements for
 * XmlSerializer. Indexes and group numbers default to -1 as the not-set mark. The ShouldSerialize
 * methods, which XmlSerializer calls by name, decide which attributes are written back, partly
 * depending on the type. Child elements stay null when absent, and the selections child is filled
 * after loading by ConfigurationRootElement.OnAfterDeserialized from the node reference. Clone
 * makes a deep copy of most of this state.
 */
using System;
using Galdetor.Xml.Elements;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	public class ConfigurationElement
	{
		private String type;
		private String mathExpression;
		private String label;
		private int functionNumber;
		private bool invert;
		
		/// <summary>
		/// -1 marks the byte, bit and group values as unset; UserLevel defaults to 1 and Factor to
		/// 1.0 when the attribute is missing.
		/// </summary>
		private int byteIndex = -1;
		private int bitIndex = -1;
		private int groupNumber = -1;
		private int groupNumberRENDALIX = -1;
		private int userLevel = 1; /* default = 1 */
		private float factor = 1.0f;

		private PresentationElement presentation;
		private DataFunctionElement dataFunction;
		private SelectionsElement selections;
		private NodeReferenceElement nodeReference;
		private LimitsElement limits;
		private AccesslevelsElement accesslevels;

		public ConfigurationElement() {
			
		}

		/// <summary>
		/// Sets only type, byte index, group number and function number; the rest keep the field
		/// defaults above.
		/// </summary>
		public ConfigurationElement(String type, int byteIndex, int groupNumber, int functionNumber) {
			this.type = type;
			this.byteIndex = byteIndex;
			this.groupNumber = groupNumber;
			this.functionNumber = functionNumber;
		}

		[XmlAttribute("type")]
		public String Type {
			get {
				return type;
			}
			set {
				type = value;
			}
		}
		
		[XmlAttribute("label")]
		public String Label {
			get {
				return label;
			}
			set {
				label = value;
			}
		}
		
		[XmlAttribute("byte")]
		public int ByteIndex {
			get {
				return byteIndex;
			}
			set {
				byteIndex = value;
			}
		}

		/// <summary>
		/// The byte attribute is read on load but never written back.
		/// </summary>
		public bool ShouldSerializeByteIndex()
		{
			return false;
		}
		
		[XmlAttribute("bit")]
		public int BitIndex {
			get {
				return bitIndex;
			}
			set {
				bitIndex = value;
			}
		}

		/// <summary>
		/// Determines wether the attribute BitIndex is serialized to XML or not.
		/// </summary>
		public bool ShouldSerializeBitIndex() {
			// Example: type "bit" with bit index 3 writes bit="3". Any other type, or bit index
			// -1, leaves the attribute out.
			return ("bit".Equals(type) && bitIndex > -1);
		}
		
		[XmlAttribute("math.expr")]
		public String MathExpression {
			get {
				return mathExpression;
			}
			set {
				mathExpression = value;
			}
		}

		[XmlAttribute("function")]
		public int FunctionNumber {
			get {
				return functionNumber;
			}
			set {
				functionNumber = value;
			}
		}

		public bool ShouldSerializeFunctionNumber() {
			// only serialize if greater than 0. '0' indicates that selection numbers are used
			//  in both the 'get' and 'set' statements. (that's how the number was originally used in the ecxoc-configuration file)
			return (!"bit".Equals(type) && functionNumber > 0);
		}
		
		[XmlAttribute("factor")]
		public float Factor {
			get {
				return factor;
			}
			set {
				factor = value;
			}
		}
		
		/// <summary> 
		/// Factor attribute will only be serialized when != 1
		/// </summary>
		public bool ShouldSerializeFactor() {
			// A factor of exactly 1.0 is left out; reading the file back yields the 1.0 default,
			// so nothing is lost.
			return (this.Factor != 1.0f);
		}
		
		/// <summary>
		/// GroupNumber, GroupNumberRENDALIX and UserLevel have no ShouldSerialize method, so they
		/// are written even when they hold the -1 or 1 defaults.
		/// </summary>
		[XmlAttribute("group")]
		public int GroupNumber {
			get {
				return groupNumber;
			}
			set {
				groupNumber = value;
			}
		}
		
		[XmlAttribute("group_rendalix")]
		public int GroupNumberRENDALIX {
			get {
				return groupNumberRENDALIX;
			}
			set {
				groupNumberRENDALIX = value;
			}
		}
		
		[XmlAttribute("ul")]
		public int UserLevel {
			get {
				return userLevel;
			}
			set {
				userLevel = value;
			}
		}
		
		[XmlAttribute("invert")]
		public bool Invert {
			get {
				return invert;
			}
			set {
				invert = value;
			}
		}
		
		public bool ShouldSerializeInvert() {
			// Invert is read from XML but never written.
			return false;
		}

		#region child nodes
		
		[XmlElement("present")]
		public PresentationElement Presentation {
			get {
				return presentation;
			}
			set {
				presentation = value;
			}
		}
		
		[XmlElement("function")]
		public DataFunctionElement DataFunction {
			get {
				return dataFunction;
			}
			set {
				dataFunction = value;
			}
		}

		[XmlElement("node-ref")]
		public NodeReferenceElement NodeReference {
			get {
				return nodeReference;
			}
			set {
				nodeReference = value;
			}
		}

		[XmlElement("limits")]
		public LimitsElement Limits {
			get {
				return this.limits;
			}
			set {
				this.limits = value;
			}
		}
		
		[XmlElement("accesslevels")]
		public AccesslevelsElement Accesslevels {
			get {
				return this.accesslevels;
			}
			set {
				this.accesslevels = value;
			}
		}

		/// <summary>
		/// After loading through ConfigurationRootElement, this can be the same SelectionsElement
		/// object that other config entries with the same node reference id share.
		/// </summary>
		[XmlElement("selections")]
		public SelectionsElement Selections {
			get {
				return this.selections;
			}
			set {
				this.selections = value;
			}
		}

		/// <summary>
		/// Group RENDALIX, user level, label, data function and access levels of this element are not
		/// copied here; the clone keeps their constructor defaults and null for data function.
		/// Access levels are copied below.
		/// </summary>
		public ConfigurationElement Clone() {
			ConfigurationElement result = new ConfigurationElement();
			result.type = this.type;
			result.byteIndex = this.byteIndex;
			result.bitIndex = this.bitIndex;
			if (this.mathExpression != null) {
				result.mathExpression = (String) this.mathExpression.Clone();
			}
			result.functionNumber = this.functionNumber;
			result.groupNumber = this.groupNumber;
			result.factor = this.factor;
			result.invert = this.invert;
			
			// clone child-element nodes:
			if (this.presentation != null) {
				result.presentation = this.presentation.Clone();
			}
			if (this.selections != null) {
				// The clone gets its own copy of the selections, so later edits do not reach the
				// shared object that OnAfterDeserialized linked in.
				result.selections = this.selections.Clone();
			}
			if (this.nodeReference != null) {
				result.nodeReference = this.nodeReference.Clone();
			}
			if (this.limits != null) {
				result.limits = this.limits.Clone();
			}
			if (this.accesslevels != null) {
				result.accesslevels = this.accesslevels.Clone();
			}
			return result;
		}        

		#endregion
	}
}
