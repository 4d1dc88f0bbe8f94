/*
 * A name and value pair written as attributes of a property element.
 */
using Galdetor.Xml.Elements;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	public class PropertyElement {
		private string name;
		private string value;
		
		public PropertyElement() {
		}
		
		public PropertyElement(string name, string value) {
			this.name = name;
			this.value = value;
		}

		/// <summary>
		/// Stores the byte as decimal text, so 7 becomes "7".
		/// </summary>
		public PropertyElement(string name, byte value) {
			this.name = name;
			this.value = value.ToString();
		}

		
		[XmlAttribute("name")]
		public string Name {
			get {
				return name;
			}
			set {
				name = value;
			}
		}
		
		[XmlAttribute("value")]
		public string Value {
			get {
				return this.value;
			}
			set {
				this.value = value;
			}
		}
		
	}
}
