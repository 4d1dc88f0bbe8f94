/*
 * Converts DataFile objects to and from XML through XmlSerializer and a DataFileRootElement tree.
 * Saving flattens the DataFile into a root element and writes it to disk, compressing it through
 * an intermediate uncompressed file when the file type asks for that. Reading deserializes the
 * root element and resolves the boiler identifier with the builder given to the constructor. It
 * then runs a version converter when one is needed and rebuilds a DataFile from the result.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Galdetor.Data;
using Galdetor.IO;
using Galdetor.Xml.Elements;
using System.Collections.Generic;
using Galdetor.Model;
using Galdetor.Configuration;

namespace Galdetor.Xml
{
	public class DataXmlFileParser : GaldetorXmlReader
	{
		protected BoilerIdentifierBuilder boilerIdentifierBuilder;
		protected FileCompressor fileCompressor;

		public DataXmlFileParser(BoilerIdentifierBuilder boilerIdentifierBuilder)
		{
			this.boilerIdentifierBuilder = boilerIdentifierBuilder;
			this.fileCompressor = new FileCompressor();
		}

		#region Write
		/// <summary>
		/// Write and compression failures come back as false. Exceptions from elsewhere, such as
		/// building the root element or deleting the intermediate file, are wrapped in an
		/// XmlException naming the file.
		/// </summary>
		public bool SaveXmlDataFile(DataFile dataFile, string fileName)
		{
			bool savedToFileSuccesFully = false;
			try
			{
				DataFileRootElement dataFileRootElement = CreateDataFileRootElement(dataFile);
				if (dataFile.FileType.Equals(FileType.CompressedSampleFileType))
				{
					// The XML first goes to the same path with the uncompressed sample extension,
					// is then compressed into fileName, and that intermediate file is deleted only
					// when both steps succeed; the && skips compression when writing failed.
					string fileNameSampleFileType = Path.ChangeExtension(fileName, FileType.SampleFileType.Extension);
					if ((SaveXmlDataRoot(fileNameSampleFileType, dataFileRootElement)) && (fileCompressor.CompressFile(fileNameSampleFileType, fileName)))
					{
						File.Delete(fileNameSampleFileType);
						savedToFileSuccesFully = true;
					}
				}
				else
				{
					savedToFileSuccesFully = SaveXmlDataRoot(fileName, dataFileRootElement);
				}
			}
			catch (Exception exception)
			{
				savedToFileSuccesFully = false;
				throw new System.Xml.XmlException("Could not serialize xml file: " + fileName, exception);
			}

			return savedToFileSuccesFully;
		}

		/// <summary>
		/// Every exception here, including the XmlException thrown by the stream overload, becomes
		/// a false result.
		/// </summary>
		protected bool SaveXmlDataRoot(string fileName, DataFileRootElement dataFileRootElement)
		{
			bool savedToFileSuccesFully = false;

			try
			{
				using (FileStream fs = File.Open(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
				{
					savedToFileSuccesFully = SaveXmlDataRoot(fs, dataFileRootElement, true);
				}
			}
			catch
			{
				savedToFileSuccesFully = false;
			}

			return savedToFileSuccesFully;
		}

		/// <summary>
		/// closeFile decides whether the StreamWriter, and with it the stream, is closed; on a
		/// serialization error it is forced to true so the writer is closed before the wrapped
		/// exception leaves.
		/// </summary>
		protected bool SaveXmlDataRoot(Stream stream, DataFileRootElement dataFileRootElement, bool closeFile)
		{
			bool savedToStreamSuccesFully = false;
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(DataFileRootElement));

			TextWriter streamWriter = null;
			try
			{
				streamWriter = new StreamWriter(stream);
				xmlSerializer.Serialize(streamWriter, dataFileRootElement);
				savedToStreamSuccesFully = true;
			}
			catch (Exception exception)
			{
				closeFile = true;
				savedToStreamSuccesFully = false;
				throw new System.Xml.XmlException("Could not serialize to stream: " + streamWriter, exception);
			}
			finally
			{
				if (closeFile && streamWriter != null)
				{
					streamWriter.Close();
				}
			}

			return savedToStreamSuccesFully;
		}

		/// <summary>
		/// DataModels keeps a fixed order. For protocol number 6 with a DISCOVER identification
		/// model, the raw configurations are added and that identification model comes first; then
		/// come all identification models and then all data models, each tagged with the
		/// application's sample time.
		/// </summary>
		protected DataFileRootElement CreateDataFileRootElement(DataFile dataFile)
		{
			DataFileRootElement result = new DataFileRootElement(dataFile.FileType.ModelIdentifier);
			result.FileHeader = new DataFileHeaderElement(dataFile.FileType, dataFile.FileType.ModelIdentifier, dataFile.ApplicationModel, dataFile.BoilerIdentifier);
			result.DataModels = new List<DataModelElement>();
			int sampleTimeMilliSeconds = dataFile.ApplicationModel.SampleTimeMilliSeconds;

			if (dataFile.BoilerIdentifier.BoilerType.ProtocolNumber == 6 && dataFile.BoilerIdentifier.IdentificationDataModel.ModelIdentifier.Equals(ModelIdentifier.DISCOVER))
			{
				foreach (string configId in dataFile.RawConfigurations.DeviceIDs)
				{
					result.AddConfiguration(configId, dataFile.RawConfigurations.GetConfiguration(configId));
				}
				result.DataModels.Add(new DataModelElement(dataFile.BoilerIdentifier.IdentificationDataModel, sampleTimeMilliSeconds));
			}

			foreach (DataModel dataModel in dataFile.IdentificationModels)
			{
				result.DataModels.Add(new DataModelElement(dataModel, sampleTimeMilliSeconds));
			}

			foreach (DataModel dataModel in dataFile.DataModels)
			{
				result.DataModels.Add(new DataModelElement(dataModel, sampleTimeMilliSeconds));
			}

			if (dataFile.MessageModel != null)
			{
				result.MessageModelElement = new MessageModelElement(dataFile.MessageModel);
			}

			return result;
		}
		#endregion

		#region Read
		public DataFile ReadXmlDataFile(string fileName)
		{
			DataFileRootElement dataFileRootElement = ReadXmlDataRoot(GetXmlTextReader(fileName));
			return ParseDataRootElement(dataFileRootElement);
		}

		protected DataFileRootElement ReadXmlDataRoot(TextReader textReader)
		{
			DataFileRootElement dataFileRootElement = null;
			if (textReader != null)
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(DataFileRootElement));
				XmlTextReader xmlTextReader = new XmlTextReader(textReader);
				// Attribute values and white space are not normalized, and a null XmlResolver
				// keeps the reader from fetching external resources such as DTDs; both readers are
				// closed in the finally block even when deserialization fails.
				xmlTextReader.Normalization = false;
				xmlTextReader.XmlResolver = null;

				try
				{
					dataFileRootElement = xmlSerializer.Deserialize(xmlTextReader) as DataFileRootElement;
				}
				catch (Exception exception)
				{
					throw new System.Xml.XmlException("Could not deserialize xml stream: " + xmlTextReader, exception);
				}
				finally
				{
					xmlTextReader.Close();
					textReader.Close();
				}
			}
			else
			{
				throw new FileNotFoundException("Could not read XmlStream object because it was null.");
			}

			return dataFileRootElement;
		}

		protected DataFile ParseDataRootElement(DataFileRootElement dataFileRootElement)
		{
			// The boiler and model identifiers are taken before any conversion, and device
			// identifiers inside the element are rewritten to this boiler identifier first.
			IBoilerIdentifier boilerIdentifier = dataFileRootElement.GetBoilerIdentifier(boilerIdentifierBuilder);
			dataFileRootElement.ChangeDeviceIdentifiers(boilerIdentifier);

			ModelIdentifier modelIdentifier = ModelIdentifier.GetModelIdentifier(dataFileRootElement.FileType);

			// Version check and file converter
			var applicationModel = (ApplicationModel)Framework.ApplicationExpert.Instance.ModelCache.GetModel(ModelIdentifier.APPLICATION);
			// The converter gets the running application's name and version from the model cache
			// and replaces the element only when it reports that the file needs converting.
			var converter = new RENDALIXConnect.RENDALIXConnectInternalDataFileConverter(applicationModel.ApplicationName, applicationModel.ApplicationVersion);
			if (converter.needsConverting(dataFileRootElement))
			{
				dataFileRootElement = converter.convert(dataFileRootElement);
			}

			DataFile dataFile = new DataFile(modelIdentifier);
			dataFile.BoilerIdentifier = boilerIdentifier;
			dataFile.IdentificationModels = dataFileRootElement.BuildDataModels(ModelIdentifier.IDENTIFICATION);
			dataFile.DataModels = dataFileRootElement.BuildDataModels(modelIdentifier);
			dataFile.MessageModel = dataFileRootElement.GetMessageModel();
			// Configurations are copied, together with the header's application version, only when
			// the file has them; otherwise RawConfigurations stays as the DataFile constructor
			// left it.
			if (dataFileRootElement.Configurations != null)
			{
				dataFile.RawConfigurations.ApplicationVersion = dataFileRootElement.FileHeader.ApplicationVersion;
				foreach (DataFileConfigurationElement xmlConfiguration in dataFileRootElement.Configurations)
				{
					dataFile.RawConfigurations.AddConfiguration(xmlConfiguration.Id, xmlConfiguration.XMLConfiguration);
				}
			}

			return dataFile;
		}
		#endregion

	}
}
