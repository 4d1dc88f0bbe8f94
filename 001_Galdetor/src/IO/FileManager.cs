/*
 * FileManager reads and writes the application's files: data files (binary or XML, chosen by
 * extension), EEPROM dumps as tab-separated address/value text, events files, and configuration,
 * user configuration and language XML. The constructor copies default device configurations and
 * languages into the user directories when the bundled version is higher, and copies only missing
 * user preferences. LateInitialize must run before data file reads or writes and before sample
 * logging, because those use the builder, model cache and sample control it sets. A compressed
 * sample file is decompressed to a temp path, which is tracked in cleanUpFiles and deleted when
 * replaced or on Dispose.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Security.AccessControl;

using Galdetor.Data;
using Galdetor.Model;
using Galdetor.Xml;
using Galdetor.Framework;
using Galdetor.Service;
using Galdetor.Language;
using System.Security.Principal;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Galdetor.IO
{
	public class FileManager : IFileManager, IDisposable
	{
		/// <summary>
		/// Set only in LateInitialize; it is used to attach and detach sampleFileControl as the
		/// SAMPLE listener.
		/// </summary>
		private IModelCache modelCache;
		private ApplicationModel applicationModel;
		private BoilerIdentifierBuilder boilerIdentifierBuilder;
		private SampleFileControl sampleFileControl;
		/// <summary>
		/// Set true by every StartLogDataFile call, even for non-sample files, but cleared only
		/// when StopLogDataFile receives SAMPLE.
		/// </summary>
		private bool samplesToFile;
		/// <summary>
		/// Holds one temp file per model identifier; adding a new path for the same identifier
		/// deletes the previous file.
		/// </summary>
		private Dictionary<ModelIdentifier, string> cleanUpFiles = new Dictionary<ModelIdentifier, string>();

		/// <summary>
		/// Only applicationModel exists at this point, so file deployment runs here, while the
		/// other dependencies arrive later through LateInitialize.
		/// </summary>
		public FileManager(ApplicationModel applicationModel)
		{
			this.applicationModel = applicationModel;

			DeployUserApplicationFiles(PathSettings.DefaultDeviceConfigsDirectory, PathSettings.DeviceConfigsDirectory, "DeviceConfigurations");
			DeployUserApplicationFiles(PathSettings.DefaultLanguagesDirectory, PathSettings.LanguagesDirectory, "Languages");
			CopyUserApplicationFiles(PathSettings.DefaultUserPreferencesDirectory, PathSettings.UserPreferencesDirectory, false);//Only copy missing files
		}

		/// <summary>
		/// Supplies dependencies that are not available at construction; the sample control is
		/// built here with the same identifier builder.
		/// </summary>
		public void LateInitialize(PropertyService propertyService, IModelCache modelCache, BoilerIdentifierBuilder boilerIdentifierBuilder)
		{
			this.boilerIdentifierBuilder = boilerIdentifierBuilder;
			this.modelCache = modelCache;

			this.sampleFileControl = new SampleFileControl(propertyService, boilerIdentifierBuilder);
		}

		/// <summary>
		/// For binary types, FileType is stamped with the type derived from the target name before
		/// writing. Any other extension is written as XML and FileType is left unchanged.
		/// </summary>
		public void WriteDataFile(DataFile dataFile, string fileName)
		{
			FileType fileType = FileType.GetFileType(fileName);
			if (FileType.BinaryDataFileTypes.Contains(fileType))
			{
				dataFile.FileType = fileType;
				DataBinaryFileWriter dataBinaryFileWriter = new DataBinaryFileWriter(boilerIdentifierBuilder);
				dataBinaryFileWriter.SaveDataFile(dataFile, fileName);
			}
			else
			{
				DataXmlFileParser dataXmlFileParser = new DataXmlFileParser(boilerIdentifierBuilder);
				dataXmlFileParser.SaveXmlDataFile(dataFile, fileName);
			}
		}

		public void WriteExcelSpreadsheet(DataFile dataFile, IDataCollectionModel dataCollectionModel, LanguageDictionary languageDictionary, string fileName)
		{
			SpreadSheetExporter exporter = new SpreadSheetExporter(languageDictionary);
			exporter.SerializeToWorkBook(dataFile, dataCollectionModel, fileName);
		}

		/// <summary>
		/// Only the events file type is accepted; a relative name is resolved against the current
		/// directory.
		/// </summary>
		public EventsModel ReadEventsModel(Galdetor.Data.FileInfo fileInfo)
		{
			if (fileInfo.FileType == FileType.EventsFileType)
			{
				EventXmlFileReader eventXmlFileReader = new EventXmlFileReader();
				return eventXmlFileReader.ReadXmlEventFile(Path.GetFullPath(fileInfo.FileName));
			}
			else
			{
				throw new Exception("This file is not an events file: " + fileInfo.FileName);
			}
		}

		/// <summary>
		/// An EPROM identifier goes to the text dump parser; every other identifier is read as an
		/// XML data file.
		/// </summary>
		public DataFile ReadDataFile(ModelIdentifier modelIdentifier, Galdetor.Data.FileInfo fileInfo)
		{
			DataFile dataFile = null;
			bool isEeprom = modelIdentifier.Equals(ModelIdentifier.EPROM);

			if (isEeprom)
				dataFile = LoadEepromDataFile((EepromModelIdentifier)modelIdentifier, fileInfo.FileName);
			else
			{
				string fileName = fileInfo.FileName;
				// The compressed file is decompressed into the temp directory under the same base
				// name with the sample extension. The path is registered under the file type's
				// model identifier, so reading another compressed file of that type deletes this
				// temp copy.
				if (FileType.CompressedSampleFileType.Equals(fileInfo.FileType))
				{
					fileName = Path.ChangeExtension(fileName, FileType.SampleFileType.Extension);
					fileName = Path.Combine(Path.GetTempPath(), Path.GetFileName(fileName));
					FileCompressor fileCompressor = new FileCompressor();
					fileCompressor.DecompressFile(fileInfo.FileName, fileName);
					SetCleanupFile(fileInfo.FileType.ModelIdentifier, fileName);
				}

				DataXmlFileParser dataXmlFileParser = new DataXmlFileParser(boilerIdentifierBuilder);
				dataFile = dataXmlFileParser.ReadXmlDataFile(fileName);

				// When IDENTIFICATION is requested but the file holds another model type, the
				// file's identification models replace its data models.
				if (!modelIdentifier.Equals(dataFile.FileType.ModelIdentifier) && modelIdentifier.Equals(ModelIdentifier.IDENTIFICATION))
					dataFile.DataModels = dataFile.IdentificationModels;
			}

			return dataFile;
		}

        /// <summary>
        /// Writes only row 0, one line per element: address, a tab, then the value. A row id of 100
        /// with two values gives lines "100\t7" and "101\t9", the format LoadEepromDataFile reads
        /// back.
        /// </summary>
        public void WriteEepromFile(DataModel eepromDataModel, string fileName)
        {
            using (StreamWriter sw = new StreamWriter(new FileStream(fileName, FileMode.Create)))
            {
                var data = eepromDataModel.GetData(0);
                var startAddress = (long)eepromDataModel.GetRowId(0);
                for (int i = 0; i < data.Length; i++)
                {
                    long address = startAddress + i;
                    sw.WriteLine(address.ToString() + "\t" + data[i]);
                }
                sw.Close();
            }
        }

		/// <summary>
		/// If the file is missing, the result holds an empty DataModel and the identifier is left
		/// unchanged.
		/// </summary>
		private DataFile LoadEepromDataFile(EepromModelIdentifier eepromModelIdentifier, string fileName)
		{
			DataModel dataModel = new DataModel(eepromModelIdentifier, eepromModelIdentifier.Device);
			List<byte> data = new List<byte>();
			int _startAdress = -1;
			int _adress = -1;
			if (System.IO.File.Exists(fileName))
			{
				// Both groups allow zero digits, so a bare tab still matches; the empty text then
				// fails parsing and is rethrown as a read failure.
				Regex theReg = new Regex(@"(?<Adress>\d*)[\t](?<Value>\d*)");
				Match theMatch = null;
				try
				{
					theMatch = theReg.Match(System.IO.File.ReadAllText(fileName, System.Text.Encoding.Default));
					while (theMatch.Success)
					{
						// Values must fit 0–255 or Byte.Parse throws. The first address becomes
						// the start and the last one seen sets the end, so the addresses are
						// treated as contiguous.
						data.Add(Byte.Parse(theMatch.Groups["Value"].Value));
						_adress = int.Parse(theMatch.Groups["Adress"].Value);
						if (_startAdress < 0)
							_startAdress = _adress;
						theMatch = theMatch.NextMatch();
					}
					// Lines at addresses 100 through 103 give StartIndex 100 and Length 103 - 100
					// + 1 = 4. The passed identifier is changed in place, and Device is cleared
					// only after the DataModel has been built with it.
					dataModel.AddData(_startAdress, data.ToArray());
					eepromModelIdentifier.StartIndex = _startAdress;
					eepromModelIdentifier.Length = _adress - _startAdress + 1;
					eepromModelIdentifier.Device = null;
				}
				catch (Exception ex)
				{
					throw new Exception("Failed to read file: " + fileName, ex);
				}
			}

			DataFile dataFile = new DataFile(eepromModelIdentifier);
			dataFile.DataModels = new DataModel[] { dataModel };
			return dataFile;

		}

		/// <summary>
		/// Each configuration loader resolves its name through FileType.GetFilePath under the
		/// Configuration data type.
		/// </summary>
		public SiemensBSBConfigurationFile LoadSiemensBSBConfigurationFile(string fileName)
		{
			SiemensBSBConfigurationXmlReader siemensBSBConfigurationXmlReader = new SiemensBSBConfigurationXmlReader();
			string path = FileType.GetFilePath(DataType.Configuration, fileName);
			return new SiemensBSBConfigurationFile(siemensBSBConfigurationXmlReader.ReadConfigurationFile(path));
		}

		public RalviniaConfigurationFile LoadRalviniaConfigurationFile(string fileName)
		{
			RalviniaConfigurationXmlReader ralviniaConfigurationXmlReader = new RalviniaConfigurationXmlReader();
			string path = FileType.GetFilePath(DataType.Configuration, fileName);
			return new RalviniaConfigurationFile(ralviniaConfigurationXmlReader.ReadConfigurationFile(path));
		}

		public CANopenConfigurationFile LoadCANopenConfigurationFile(string fileName)
		{
			CANopenConfigurationXmlReader cANopenConfigurationXmlReader = new CANopenConfigurationXmlReader();
			string path = FileType.GetFilePath(DataType.Configuration, fileName);
			return new CANopenConfigurationFile(cANopenConfigurationXmlReader.ReadConfigurationFile(path));
		}

		/// <summary>
		/// Returns an empty string rather than throwing when the resolved file does not exist.
		/// </summary>
		public string LoadRawBoilerConfigurationFile(string fileName)
		{

			string sPath = FileType.GetFilePath(DataType.Configuration, fileName);
			if (!File.Exists(sPath))
			{
				return String.Empty;
			}
			   
			string s = String.Empty;
			using (StreamReader sr = new StreamReader(sPath))
			{
				s = sr.ReadToEnd();
			}
			return s;
		}

		/// <summary>
		/// Returns null when the resolved file does not exist.
		/// </summary>
		public BoilerConfigurationFile LoadBoilerConfigurationFile(string fileName)
		{
			BoilerConfigurationFile boilerConfigurationFile = null;
			string path = FileType.GetFilePath(DataType.Configuration, fileName);
			if (File.Exists(path))
			{
				ConfigurationXmlReader reader = new ConfigurationXmlReader(ApplicationExpert.Instance.LanguageDictionary);
				boilerConfigurationFile = new BoilerConfigurationFile(reader.ReadConfigurationFile(path));
			}
			return boilerConfigurationFile;
		}

        /// <summary>
        /// Parses configuration text already in memory, together with its application version,
        /// without touching the disk.
        /// </summary>
        public BoilerConfigurationFile LoadBoilerConfigurationFileFromString(string rawConfiguration, string applicationVersion)
        {
            
            
            ConfigurationXmlReader reader = new ConfigurationXmlReader(ApplicationExpert.Instance.LanguageDictionary);
            return new BoilerConfigurationFile(reader.ReadConfigurationFromString(rawConfiguration, applicationVersion));
            
        }

		/// <summary>
		/// Searches DeviceConfigsDirectory for prefix*.xml and uses only the first match. The name
		/// is then resolved again through GetFilePath, and the method returns null if there is no
		/// match or the resolved path is missing.
		/// </summary>
		public BoilerConfigurationFile LoadDeviceConfigurationFile(string fileNamePrefix)
		{
			BoilerConfigurationFile boilerConfigurationFile = null;
			string[] files = Directory.GetFiles(PathSettings.DeviceConfigsDirectory, fileNamePrefix + "*.xml");
			if (files.Length != 0)
			{
				string path = FileType.GetFilePath(DataType.Configuration, Path.GetFileName(files[0]));
				if (File.Exists(path))
				{
					ConfigurationXmlReader reader = new ConfigurationXmlReader(ApplicationExpert.Instance.LanguageDictionary);
					boilerConfigurationFile = new BoilerConfigurationFile(reader.ReadConfigurationFile(path));
				}
			}
			return boilerConfigurationFile;
		}

		public UserConfigurationFile LoadUserConfigurationFile(string fileName, IBoilerIdentifier boilerIdentifier)
		{
			string path = FileType.GetFilePath(DataType.UserConfiguration, fileName);
			UserConfigurationXmlFileParser userConfigurationXmlFileParser = new UserConfigurationXmlFileParser();
			UserConfigurationFile userConfigurationFile = userConfigurationXmlFileParser.ReadUserConfigurationFile(path, boilerIdentifier);
			// The file is parsed before the version check. On a mismatch the file is deleted only
			// if it exists, and an empty UserConfigurationFile is returned instead.
			if (boilerIdentifier.ConfigurationVersion != userConfigurationFile.DeviceConfigurationVersion && File.Exists(path))
			{
				//The User Configuration does not match the BoilerConfiguration.
				//remove file and start over.
				File.Delete(path);
				string error = string.Format("Deleted UserConfiguration file because its version ({0}) did not match that of the BoilerConfiguration ({1}). File={2}.", userConfigurationFile.DeviceConfigurationVersion, boilerIdentifier.ConfigurationVersion, path);
				ApplicationExpert.Instance.Logger.Warning(error);
				userConfigurationFile = new UserConfigurationFile();
			}
			return userConfigurationFile;
		}

		public void SaveUserConfigurationFile(UserConfigurationFile userConfigurationFile, string fileName)
		{
			string path = FileType.GetFilePath(DataType.UserConfiguration, fileName);
			UserConfigurationXmlFileParser userConfigurationXmlFileParser = new UserConfigurationXmlFileParser();
			userConfigurationXmlFileParser.WriteUserConfigurationFile(path, userConfigurationFile);
		}

		/// <summary>
		/// Always reads the fixed DeviceConfiguration.xml and returns the boiler types from its
		/// boiler configurations element.
		/// </summary>
		public List<BoilerTypeBase> LoadBoilerTypes()
		{

			string path = FileType.GetFilePath(DataType.Configuration, "DeviceConfiguration.xml");
			ConfigurationXmlReader reader = new ConfigurationXmlReader(ApplicationExpert.Instance.LanguageDictionary);
			Xml.Elements.GaldetorConfigurationRootElement de = reader.DeserializeGaldetorConfiguration(path);
			return reader.GetBoilerTypes(de.BoilerConfigurationsElement);
		}

		public LanguageDictionary LoadLanguageDictionary(LanguageName languageName)
		{
			LanguageXmlReader languageXmlReader = new LanguageXmlReader();
			// The language file name comes from the reader's mapping of languageName.
			string path = FileType.GetFilePath(DataType.Language, languageXmlReader.GetFileName(languageName));
			return new LanguageDictionary(languageXmlReader.GetDictionary(path));
		}

		public void StartLogDataFile(DataFile dataFile, Galdetor.Data.FileInfo fileInfo)
		{
			// Only SAMPLE files get the sample control. It is started with the file before being
			// registered, so no model notifications reach it before Start has run.
			if (dataFile.FileType.ModelIdentifier.Equals(ModelIdentifier.SAMPLE))
			{
				this.sampleFileControl.Start(dataFile, fileInfo);
				this.modelCache.RegisterModelListener(this.sampleFileControl, ModelIdentifier.SAMPLE);
			}
			samplesToFile = true;
		}

		public void StopLogDataFile(ModelIdentifier modelIdentifier)
		{
			if (samplesToFile)
			{
				if (modelIdentifier.Equals(ModelIdentifier.SAMPLE))
				{
					// Reverses the start order: the control is unregistered before Stop, so no
					// notifications arrive after it stops.
					this.modelCache.UnregisterModelListener(this.sampleFileControl, ModelIdentifier.SAMPLE);
					this.sampleFileControl.Stop();
					samplesToFile = false;
				}
			}
		}

		/// <summary>
		/// Missing sources are skipped without affecting the result. An existing destination is
		/// deleted first so the move can replace it, and a failure on one file sets the result to
		/// false but does not stop the rest. An empty list returns true.
		/// </summary>
		public bool MoveFiles(List<string> sourceFiles, string destinationPath)
		{
			bool success = true;
			foreach (string file in sourceFiles)
			{
				if (File.Exists(file))
				{
					string destFileFullPath = destinationPath + Path.DirectorySeparatorChar + Path.GetFileName(file);
					try
					{
						if (File.Exists(destFileFullPath))
							File.Delete(destFileFullPath);
						File.Move(file, destFileFullPath);
					}
					catch
					{
						success = false;
					}
				}
			}
			return success;
		}

		/// <summary>
		/// Deletes the previous temp file for this identifier unless the path is the same; delete
		/// errors are ignored and the new path replaces the entry.
		/// </summary>
		private void SetCleanupFile(ModelIdentifier modelIdentifier, string filePath)
		{
			if (cleanUpFiles.ContainsKey(modelIdentifier))
			{
				try
				{
					string oldFile = cleanUpFiles[modelIdentifier];
					if (oldFile != filePath)
						if (File.Exists(oldFile))
							File.Delete(oldFile);
				}
				catch
				{
				}
			}
			cleanUpFiles.Remove(modelIdentifier);
			cleanUpFiles.Add(modelIdentifier, filePath);
		}

		/// <summary>
		/// The default version comes from the default directory's VersionInfo.xml item, falling
		/// back to "0". The user version comes from applicationModel. A higher default, or an
		/// IOException on the comparison path, triggers an overwriting copy and records the default
		/// version.
		/// </summary>
		private void DeployUserApplicationFiles(string defaultDir, string userDir, string versionItemName)
		{
			VersionInfo defaultVersionInfo = new VersionInfo(Path.Combine(defaultDir, "VersionInfo.xml"));
			string defaultVersion = defaultVersionInfo.TryGetValue(versionItemName, "0");

			try
			{
				VersionInfo userVersionInfo = new VersionInfo(Path.Combine(userDir, "VersionInfo.xml"));
				string userVersion = this.applicationModel.GetVersion(versionItemName);
				VersionTool.ComparisonResult versionComparison = VersionTool.CompareVersions(defaultVersion, userVersion);
				if (VersionTool.ComparisonResult.Higher == versionComparison)
				{
					CopyUserApplicationFiles(defaultDir, userDir, true);
					this.applicationModel.ChangeVersion(versionItemName, defaultVersion);
				}
			}
			catch (IOException)
			{
				CopyUserApplicationFiles(defaultDir, userDir, true);
				this.applicationModel.ChangeVersion(versionItemName, defaultVersion);
			}
		}

		/// <summary>
		/// Each file gets three steps (copy, Modify permission for the current Windows user, normal
		/// attributes), each with its own error handling, so a failure on one file does not stop
		/// the others. Without overwrite, an existing file is not copied, yet it still gets the
		/// permission and attribute steps. An IOException while creating or listing directories
		/// ends the method silently.
		/// </summary>
		private void CopyUserApplicationFiles(string sourceDirectory, string targetDirectory, bool overwrite)
		{
			try
			{
				if (!Directory.Exists(targetDirectory))
					Directory.CreateDirectory(targetDirectory);

				foreach (string sourceFile in Directory.GetFiles(sourceDirectory))
				{
					string targetFile = Path.Combine(targetDirectory, Path.GetFileName(sourceFile));

					//Copy file
					try
					{
						if (overwrite || !File.Exists(targetFile))
							File.Copy(sourceFile, targetFile, overwrite);
					}
					catch (IOException)
					{
					}

					//Give the current user modify permission on the new file
					try
					{
						System.IO.FileInfo newFileInfo = new System.IO.FileInfo(targetFile);
						FileSecurity newFileSecurity = newFileInfo.GetAccessControl();
						// Adds an Allow rule for Modify on the target for the identity running the
						// process.
						newFileSecurity.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().User, FileSystemRights.Modify, AccessControlType.Allow));
						newFileInfo.SetAccessControl(newFileSecurity);
					}
					catch (UnauthorizedAccessException)
					{
					}
					catch (PlatformNotSupportedException)
					{
						// Mono has no file ACLs (GetAccessControl throws this); the copy is the user's own file there.
					}

					//Mark file not readonly
					try
					{
						// Setting Normal clears every other attribute, including read-only.
						File.SetAttributes(targetFile, FileAttributes.Normal);
					}
					catch (IOException)
					{
					}
				}
			}
			catch (IOException)
			{
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Deletes all tracked temp files and ignores failures, then empties the map so a second
		/// call does nothing.
		/// </summary>
		public void Dispose()
		{
			foreach (string file in cleanUpFiles.Values)
			{
				try
				{
					if (File.Exists(file))
						File.Delete(file);
				}
				catch
				{
				}
			}
			cleanUpFiles.Clear();
		}

		#endregion
	}
}
