/*
 * Maps a present element with four texts (code, name, description and unit), each given either as
 * a number in the .nr attribute or as literal text in the .txt attribute, plus a struct name.
 * Numbers default to -1 and are written only when 0 or more; texts are written only when non-null.
 * The Get...Type functions tell which form a slot uses, and Clone copies every field.
 */
using System;
using Galdetor.Xml.Elements;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	public class PresentationElement
	{
		private int codeNumber = -1;
		private String codeText;
		private int nameNumber = -1;
		private String nameText;
		private int descriptionNumber = -1;
		private String descriptionText;
		private int unitNumber = -1;
		private String unitText;

        private String structName;

		public PresentationElement() {
			
		}

		/// <summary>
		/// Sets the four numbers only; the texts and the struct name stay null.
		/// </summary>
		public PresentationElement(int codeNumber, int nameNumber, int descriptionNumber, int unitNumber) {
			this.codeNumber = codeNumber;
			this.nameNumber = nameNumber;
			this.descriptionNumber = descriptionNumber;
			this.unitNumber = unitNumber;
		}

		
		[XmlAttribute("code.nr")]
		public int CodeNumber {
			get {
				return codeNumber;
			}
			set {
				codeNumber = value;
			}
		}
		public bool ShouldSerializeCodeNumber() {
			// For an int, > -1 means 0 or more, the same test GetAttributeType uses for
			// NumberType.
			return codeNumber > -1;
		} 

		[XmlAttribute("code.txt")]
		public String CodeText {
			get {
				return codeText;
			}
			set {
				codeText = value;
			}
		}
		public bool ShouldSerializeCodeText() {
			return codeText != null;
		} 

		[XmlAttribute("name.nr")]
		public int NameNumber {
			get {
				return nameNumber;
			}
			set {
				nameNumber = value;
			}
		}
		public bool ShouldSerializeNameNumber() {
			return nameNumber > -1;
		} 

		[XmlAttribute("name.txt")]
		public String NameText {
			get {
				return nameText;
			}
			set {
				nameText = value;
			}
		}
		public bool ShouldSerializeNameText() {
			return nameText != null;
		} 

		[XmlAttribute("description.nr")]
		public int DescriptionNumber {
			get {
				return descriptionNumber;
			}
			set {
				descriptionNumber = value;
			}
		}
		public bool ShouldSerializeDescriptionNumber() {
			return descriptionNumber > -1;
		} 

		[XmlAttribute("description.txt")]
		public String DescriptionText {
			get {
				return descriptionText;
			}
			set {
				descriptionText = value;
			}
		}
		public bool ShouldSerializeDescriptionText() {
			return descriptionText != null;
		} 

		[XmlAttribute("unit.nr")]
		public int UnitNumber {
			get {
				return unitNumber;
			}
			set {
				unitNumber = value;
			}
		}
		public bool ShouldSerializeUnitNumber() {
			return unitNumber > -1;
		} 

		[XmlAttribute("unit.txt")]
		public String UnitText {
			get {
				return unitText;
			}
			set {
				unitText = value;
			}
		}
		public bool ShouldSerializeUnitText() {
			return unitText != null;
		}

		/// <summary>
		/// StructName has no ShouldSerialize method; XmlSerializer leaves out a null string
		/// attribute.
		/// </summary>
		[XmlAttribute("struct.name")]
		public String StructName {
			get {
				return structName;
			}
			set {
				structName = value;
			}
		}

		#region Functions
		/// <summary>
		/// Each getter applies the same rule to its own number and text pair.
		/// </summary>
		public AttributeType GetCodeType() {
			return GetAttributeType(this.codeNumber, this.codeText);
		}
		
		public AttributeType GetNameType() {
			return GetAttributeType(this.nameNumber, this.nameText);
		}

		public AttributeType GetDescriptionType() {
			return GetAttributeType(this.descriptionNumber, this.descriptionText);
		}

		public AttributeType GetUnitType() {
			return GetAttributeType(this.unitNumber, this.unitText);
		}
		
		/// <summary>
		/// Text wins over number. Examples: number 5 with text "x" gives TextType, number 0 with
		/// null text gives NumberType, and -1 with null text gives NullType.
		/// </summary>
		private AttributeType GetAttributeType(int number, String text) {
			if (text != null) {
				return AttributeType.TextType;
			}
			else if (number >= 0) {
				return AttributeType.NumberType;
			}
			else {
				return AttributeType.NullType;
			}
		} 

		#endregion

		/// <summary>
		/// Every field is copied, so the clone serializes to the same attributes as the source.
		/// </summary>
		public PresentationElement Clone() {
			PresentationElement result = new PresentationElement();
			result.codeNumber = this.codeNumber;
			if (this.codeText != null) {
				result.codeText = (String) this.codeText.Clone();
			}
			result.nameNumber = this.nameNumber;
			if (this.nameText != null) {
				result.nameText = (String) this.nameText.Clone();
			}
			result.descriptionNumber = this.descriptionNumber;
			if (this.descriptionText != null) {
				result.descriptionText = (String) this.descriptionText.Clone();
			}
			result.unitNumber = this.unitNumber;
			if (this.unitText != null) {
				result.unitText = (String) this.unitText.Clone();
			}
			result.structName = this.structName;
			return result;
		}        
	}
}
