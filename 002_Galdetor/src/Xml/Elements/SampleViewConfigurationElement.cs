/*
 * Maps one line element of a sample view configuration: group, index, device and visible
 * attributes.
 */
using System;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	[Serializable]
	public class SampleViewConfigurationElement
	{
		private int group;
		private int index;
		/// <summary>
		/// Visible is kept as the raw attribute text, not parsed to a bool.
		/// </summary>
		private string visible;
		private string device;

		public SampleViewConfigurationElement()
		{
			
		}

		[XmlAttribute("group")]
		public int Group {
			get {
				return group;
			}
			set {
				group = value;
			}
		}

		[XmlAttribute("index")]
		public int Index {
			get {
				return index;
			}
			set {
				index = value;
			}
		}

		[XmlAttribute("device")]
		public string Device {
			get {
				return device;
			}
			set {
				device = value;
			}
		}

		[XmlAttribute("visible")]
		public string Visible {
			get {
				return visible;
			}
			set {
				visible = value;
			}
		}
	}
}
