/*
 * Maps the root element of a Ralvinia command file for XmlSerializer. It holds six command lists,
 * one each for the identification, sample, parameter, error, failure and counter models, plus a
 * checksum. Each list element holds its command elements directly, with no wrapper section between
 * them.
 */
using System;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements.RalviniaConfigurationElements
{
	/// <summary>
	/// The root of a Ralvinia command file: one list of commands per model and the checksum.
	/// </summary>
	[XmlRoot("ralviniaconfiguration")]
	[Serializable]
	public class RalviniaConfigurationRootElement
	{
		#region Fields
		/// <summary>
		/// Every list starts empty, so a model whose element is missing from the file still has a
		/// list to read. An element that is present in the file replaces this default through the
		/// setter.
		/// </summary>
		private RalviniaCommandListElement identificationElement = new RalviniaCommandListElement();
		private RalviniaCommandListElement sampleElement = new RalviniaCommandListElement();
		private RalviniaCommandListElement parameterElement = new RalviniaCommandListElement();
		private RalviniaCommandListElement errorElement = new RalviniaCommandListElement();
		private RalviniaCommandListElement failureElement = new RalviniaCommandListElement();
		private RalviniaCommandListElement counterElement = new RalviniaCommandListElement();
		/// <summary>
		/// Unlike the lists, this has no default, so a file without a checksum element leaves it
		/// null.
		/// </summary>
		private ChecksumElement checksumElement;
		#endregion

		#region Public properties
		/// <summary>
		/// The serializer matches these lowercase element names case-sensitively.
		/// </summary>
		[XmlElement("identification")]
		public RalviniaCommandListElement IdentificationElement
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
		public RalviniaCommandListElement SampleElement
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
		public RalviniaCommandListElement ParameterElement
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
		public RalviniaCommandListElement ErrorElement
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

		[XmlElement("failure")]
		public RalviniaCommandListElement FailureElement
		{
			get
			{
				return failureElement;
			}
			set
			{
				failureElement = value;
			}
		}

		[XmlElement("counter")]
		public RalviniaCommandListElement CounterElement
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
