/*
 * Answers lookups against a parsed configuration root element. It tells whether an error or
 * failure number is configured as blocking or locking, gives the data type and length of a
 * datapoint found by object number, and returns the sample, parameter, error, counter and
 * identification lists. Every lookup scans the lists again, and nothing is cached. A number
 * missing from the error code list is logged as a warning with localized text and counts as
 * neither blocking nor locking.
 */
using Galdetor.Framework;
using Galdetor.Language;
using Galdetor.Xml.Elements;
using System.Collections.Generic;

namespace Galdetor.IO
{
	public class SiemensBSBConfigurationFile
	{
		private SiemensBSBConfigurationRootElement siemensBSBConfigurationRootElement;
		
		/// <summary>
		/// The first entry with the number decides: the result is true only if its type is exactly
		/// "blocking", compared case-sensitively. An entry of any other type returns false without
		/// a warning.
		/// </summary>
		public bool IsConfiguredAsBlocking(long errorNumber)
		{
			string configuration;
			
			foreach (SiemensBSBErrorCodeElement error in siemensBSBConfigurationRootElement.ErrorCodesElement.ErrorCodes)
			{
				if (error.Number == errorNumber)
				{
					return error.Type == "blocking";
				};
			}
			configuration = ApplicationExpert.Instance.LanguageDictionary.GetText(DICTIONARY_TAG.TEXT_ERRORCODE_NOT_IN_CONFIG);
			ApplicationExpert.Instance.Logger.Warning(string.Format("{0} code: {1}", configuration, errorNumber));
			return false;
		}
		
		/// <summary>
		/// Searches the same error code list as IsConfiguredAsBlocking, but matches the type
		/// "locking" and logs the failure-code text when the number is absent.
		/// </summary>
		public bool IsConfiguredAsLocking(long failureNumber)
		{
			string configuration;
			
			foreach (SiemensBSBErrorCodeElement error in siemensBSBConfigurationRootElement.ErrorCodesElement.ErrorCodes)
			{
				if (error.Number == failureNumber)
				{
					return error.Type == "locking";
				};
			}
			configuration = ApplicationExpert.Instance.LanguageDictionary.GetText(DICTIONARY_TAG.TEXT_FAILURECODE_NOT_IN_CONFIG);
			ApplicationExpert.Instance.Logger.Warning(string.Format("{0} code: {1}", configuration, failureNumber));
			return false;
		}
		
		/// <summary>
		/// Null when no datapoint has the object number.
		/// </summary>
		public string GetDatatype(uint objectNumber)
		{
			string dataType = null;
			
			SiemensBSBDatapointElement datapoint = GetDatapoint(objectNumber);
			if (datapoint != null)
			{
				dataType = datapoint.DataType;
			}
			return dataType;
		}
		
		/// <summary>
		/// Gives 0 when no datapoint has the object number, which looks the same as a configured
		/// length of 0.
		/// </summary>
		public uint GetLength(uint objectNumber)
		{
			uint length = 0;
			
			SiemensBSBDatapointElement datapoint = GetDatapoint(objectNumber);
			if (datapoint != null)
			{
				length = datapoint.Length;
			}
			return length;
		}
		
		/// <summary>
		/// Falls back to an empty list when the samples element or its list is missing; the other
		/// list getters do no such check.
		/// </summary>
		public List<SiemensBSBDatapointElement> GetSamples()
		{
			List<SiemensBSBDatapointElement> samples = new List<SiemensBSBDatapointElement>();
			if (siemensBSBConfigurationRootElement.SamplesElement != null && siemensBSBConfigurationRootElement.SamplesElement.Samples != null)
			{
				samples = siemensBSBConfigurationRootElement.SamplesElement.Samples;
			}
			return samples;
		}
		
		public List<SiemensBSBDatapointElement> GetParameters()
		{
			return siemensBSBConfigurationRootElement.ParametersElement.Parameters;
		}
		
		public List<SiemensBSBErrorElement> GetErrors()
		{
			return siemensBSBConfigurationRootElement.ErrorsElement.Errors;
		}
		
		public List<SiemensBSBDatapointElement> GetCounters()
		{
			return siemensBSBConfigurationRootElement.CountersElement.Counters;
		}
		
		public List<SiemensBSBDatapointElement> GetIdentifications()
		{
			return siemensBSBConfigurationRootElement.IdentificationsElement.Identifications;
		}
		
		public SiemensBSBConfigurationFile(SiemensBSBConfigurationRootElement siemensBSBConfigurationRootElement)
		{
			this.siemensBSBConfigurationRootElement = siemensBSBConfigurationRootElement;
		}
		
		/// <summary>
		/// Searches parameters, samples, counters, identifications and then the error code and time entries, and
		/// returns the first match on ObjectNumber.
		/// </summary>
		private SiemensBSBDatapointElement GetDatapoint(uint objectNumber)
		{
			SiemensBSBDatapointElement datapoint = null;
			
			// The combined list is rebuilt on every call.
			List<SiemensBSBDatapointElement> datapoints = new List<SiemensBSBDatapointElement>();
			datapoints.AddRange(GetParameters());
			datapoints.AddRange(GetSamples());
			datapoints.AddRange(GetCounters());
			datapoints.AddRange(GetIdentifications());
			foreach (SiemensBSBErrorElement error in GetErrors())
			{
				datapoints.Add(error.Code);
				datapoints.Add(error.Time);
			}
			// When object numbers repeat, the earlier list wins, so a parameter is found before a
			// sample with the same number.
			foreach (SiemensBSBDatapointElement temp in datapoints)
			{
				if (temp.ObjectNumber == objectNumber)
				{
					datapoint = temp;
					break;
				}
			}
			return datapoint;
		}
	}
}
