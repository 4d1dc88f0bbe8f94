/*
 * Maps the root element of a Siemens BSB datapoint file for XmlSerializer. It has four datapoint
 * sections (identifications, parameters, samples and counters), a section of error slots, a
 * section of error codes and a checksum. Each section is a wrapper element around one list. The
 * constructor builds every wrapper with an empty list, and a section present in the file replaces
 * its default through the property setter. The checksum alone gets no default.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// The root of a Siemens BSB datapoint file: the datapoints of each model, the error slots,
	/// the error codes and the checksum.
	/// </summary>
	[XmlRoot("siemensbsbconfiguration")]
	[Serializable]
	public class SiemensBSBConfigurationRootElement
	{
		#region Fields
		/// <summary>
		/// The first four wrappers hold lists of the same datapoint type, so the same attributes
		/// (object number, data type and byte offset) describe the datapoints of every model.
		/// </summary>
		private SiemensBSBConfigurationIdentificationsElement identificationsElement;
		private SiemensBSBConfigurationParametersElement parametersElement;
		private SiemensBSBConfigurationSamplesElement samplesElement;
		private SiemensBSBConfigurationCountersElement countersElement;
		private SiemensBSBConfigurationErrorsElement errorsElement;
		private SiemensBSBConfigurationErrorCodesElement errorCodesElement;
		/// <summary>
		/// The constructor does not set this, so it stays null when the file has no checksum
		/// element.
		/// </summary>
		private ChecksumElement checksumElement;
		#endregion

		/// <summary>
		/// Every section starts empty, so a file may leave out a section it does not need.
		/// </summary>
		public SiemensBSBConfigurationRootElement()
		{
			// Both the wrapper and its list are created. Code that reads the list of a section the
			// file left out then gets an empty list, not a null at either level.
			identificationsElement = new SiemensBSBConfigurationIdentificationsElement() { Identifications = new List<SiemensBSBDatapointElement>() };
			parametersElement = new SiemensBSBConfigurationParametersElement() { Parameters = new List<SiemensBSBDatapointElement>() };
			samplesElement = new SiemensBSBConfigurationSamplesElement() { Samples = new List<SiemensBSBDatapointElement>() };
			countersElement = new SiemensBSBConfigurationCountersElement() { Counters = new List<SiemensBSBDatapointElement>() };
			// Error slots are not plain datapoints: each one pairs a code datapoint with a time
			// datapoint.
			errorsElement = new SiemensBSBConfigurationErrorsElement() { Errors = new List<SiemensBSBErrorElement>() };
			errorCodesElement = new SiemensBSBConfigurationErrorCodesElement() { ErrorCodes = new List<SiemensBSBErrorCodeElement>() };
		}

		#region Public properties
		[XmlElement("identifications")]
		public SiemensBSBConfigurationIdentificationsElement IdentificationsElement
		{
			get
			{
				return identificationsElement;
			}
			set
			{
				identificationsElement = value;
			}
		}

		[XmlElement("parameters")]
		public SiemensBSBConfigurationParametersElement ParametersElement
		{
			get
			{
				return parametersElement;
			}
			set
			{
				parametersElement = value;
			}
		}

		[XmlElement("samples")]
		public SiemensBSBConfigurationSamplesElement SamplesElement
		{
			get
			{
				return samplesElement;
			}
			set
			{
				samplesElement = value;
			}
		}

		[XmlElement("counters")]
		public SiemensBSBConfigurationCountersElement CountersElement
		{
			get
			{
				return countersElement;
			}
			set
			{
				countersElement = value;
			}
		}

		[XmlElement("errors")]
		public SiemensBSBConfigurationErrorsElement ErrorsElement
		{
			get
			{
				return errorsElement;
			}
			set
			{
				errorsElement = value;
			}
		}

		/// <summary>
		/// The serializer matches element names case-sensitively, so the file must use these
		/// lowercase names, including the single word errorcodes.
		/// </summary>
		[XmlElement("errorcodes")]
		public SiemensBSBConfigurationErrorCodesElement ErrorCodesElement
		{
			get
			{
				return errorCodesElement;
			}
			set
			{
				errorCodesElement = value;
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
