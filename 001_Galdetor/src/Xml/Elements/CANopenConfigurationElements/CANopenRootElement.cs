using System;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements.CANopenConfigurationElements
{
	/// <summary>
	/// The root of a CANopen datapoint file: one list of SDO objects per model and the checksum.
	/// The error list serves both the error and the failure log.
	/// </summary>
	[XmlRoot("canopenconfiguration")]
	[Serializable]
	public class CANopenRootElement
	{
		#region Fields
		private CANopenSDOListElement identificationElement = new CANopenSDOListElement();
		private CANopenSDOListElement sampleElement = new CANopenSDOListElement();
		private CANopenSDOListElement parameterElement = new CANopenSDOListElement();
		private CANopenSDOListElement errorElement = new CANopenSDOListElement();
		private CANopenSDOListElement counterElement = new CANopenSDOListElement();
		private CANopenSDOListElement boilerConfigNrElement = new CANopenSDOListElement();
		private ChecksumElement checksumElement;
		#endregion

		#region Public properties
		[XmlElement("identification")]
		public CANopenSDOListElement IdentificationElement
		{
			get
			{
				return identificationElement;
			}
			set
			{
				identificationElement = value;
			}
		}

		[XmlElement("sample")]
		public CANopenSDOListElement SampleElement
		{
			get
			{
				return sampleElement;
			}
			set
			{
				sampleElement = value;
			}
		}

		[XmlElement("parameter")]
		public CANopenSDOListElement ParameterElement
		{
			get
			{
				return parameterElement;
			}
			set
			{
				parameterElement = value;
			}
		}

		[XmlElement("error")]
		public CANopenSDOListElement ErrorElement
		{
			get
			{
				return errorElement;
			}
			set
			{
				errorElement = value;
			}
		}

		[XmlElement("counter")]
		public CANopenSDOListElement CounterElement
		{
			get
			{
				return counterElement;
			}
			set
			{
				counterElement = value;
			}
		}

		[XmlElement("boilerconfignr")]
		public CANopenSDOListElement BoilerConfigNrElement
		{
			get
			{
				return boilerConfigNrElement;
			}
			set
			{
				boilerConfigNrElement = value;
			}
		}

		/// <summary>
		/// Null when the file has no checksum; the reader then refuses the file.
		/// </summary>
		[XmlElement("checksum", typeof(ChecksumElement))]
		public ChecksumElement Checksum
		{
			get
			{
				return checksumElement;
			}
			set
			{
				checksumElement = value;
			}
		}
		#endregion
	}
}
