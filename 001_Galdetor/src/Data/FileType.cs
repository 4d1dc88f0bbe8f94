using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Galdetor.IO;

namespace Galdetor.Data
{
	/// <summary>
	/// The kinds of file the program reads and writes. Each kind is one of the static instances
	/// below, so kinds are compared by reference. An extension is given without its dot.
	/// </summary>
	public class FileType
	{
		private static readonly List<FileType> all = new List<FileType>();

		// The first kind listed for a model is its default kind (GetFileType(ModelIdentifier)).
		public static readonly FileType SampleFileType = new FileType("smp", "Galdetor sample files", ModelIdentifier.SAMPLE);
		public static readonly FileType CompressedSampleFileType = new FileType("smz", "Galdetor compressed sample files", ModelIdentifier.SAMPLE);
		public static readonly FileType BinSampleFileType = new FileType("smb", "Galdetor binary sample files", ModelIdentifier.SAMPLE);
		public static readonly FileType RlmFileType = new FileType("rlm", "Galdetor 2 log files", ModelIdentifier.SAMPLE);
		public static readonly FileType ParameterFileType = new FileType("par", "Galdetor parameter files", ModelIdentifier.PARAMETER);
		public static readonly FileType BinParameterFileType = new FileType("pab", "Galdetor binary parameter files", ModelIdentifier.PARAMETER);
		public static readonly FileType CounterFileType = new FileType("cnt", "Galdetor counter files", ModelIdentifier.COUNTER);
		public static readonly FileType ErrorFileType = new FileType("err", "Galdetor error files", ModelIdentifier.ERROR);
		public static readonly FileType FailureFileType = new FileType("fai", "Galdetor failure files", ModelIdentifier.FAILURE);
		public static readonly FileType IdentificationFileType = new FileType("idf", "Galdetor identification files", ModelIdentifier.IDENTIFICATION);
		public static readonly FileType EepromFileType = new FileType("eep", "Galdetor EEPROM files", ModelIdentifier.EPROM);
		public static readonly FileType EventsFileType = new FileType("evt", "Galdetor events files", ModelIdentifier.EVENTS);
		/// <summary>
		/// Spreadsheet exports (SpreadsheetML); no data file, so it has no model.
		/// </summary>
		public static readonly FileType ExcelFileType = new FileType("xls", "Excel spreadsheets", null);

		/// <summary>
		/// The kinds written and read by DataBinaryFileWriter and DataBinaryFileReader.
		/// </summary>
		public static readonly ReadOnlyCollection<FileType> BinaryDataFileTypes =
			new ReadOnlyCollection<FileType>(new FileType[] { BinSampleFileType, BinParameterFileType });

		private readonly string extension;
		private readonly string description;
		private readonly ModelIdentifier modelIdentifier;

		private FileType(string extension, string description, ModelIdentifier modelIdentifier)
		{
			this.extension = extension;
			this.description = description;
			this.modelIdentifier = modelIdentifier;
			all.Add(this);
		}

		public string Extension
		{
			get { return extension; }
		}

		/// <summary>
		/// A file dialog filter entry, for example "Galdetor parameter files (*.par)|*.par".
		/// </summary>
		public string Filter
		{
			get { return string.Format("{0} (*.{1})|*.{1}", description, extension); }
		}

		public ModelIdentifier ModelIdentifier
		{
			get { return modelIdentifier; }
		}

		/// <summary>
		/// The data file kind of a file name, by its extension (case-insensitive); null when the
		/// name is no data file of this program.
		/// </summary>
		public static FileType GetFileType(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
				return null;
			string fileExtension = Path.GetExtension(fileName).TrimStart('.');
			foreach (FileType fileType in all)
			{
				if (fileType.modelIdentifier != null && string.Equals(fileType.extension, fileExtension, StringComparison.OrdinalIgnoreCase))
					return fileType;
			}
			return null;
		}

		/// <summary>
		/// The default (XML, or for EEPROM text) kind of a model; throws for a model that is never
		/// kept in a file.
		/// </summary>
		public static FileType GetFileType(ModelIdentifier modelIdentifier)
		{
			foreach (FileType fileType in all)
			{
				if (fileType.modelIdentifier != null && fileType.modelIdentifier.Equals(modelIdentifier))
					return fileType;
			}
			throw new ArgumentException("No file type for model " + modelIdentifier);
		}

		/// <summary>
		/// The binary kind of a model, for boilers without a configuration; models that have no
		/// binary kind get their default kind.
		/// </summary>
		public static FileType GetBinFileType(ModelIdentifier modelIdentifier)
		{
			foreach (FileType fileType in BinaryDataFileTypes)
			{
				if (fileType.modelIdentifier.Equals(modelIdentifier))
					return fileType;
			}
			return GetFileType(modelIdentifier);
		}

		/// <summary>
		/// The path of a configuration, user configuration or language file in the per-user
		/// folders (PathSettings).
		/// </summary>
		public static string GetFilePath(DataType dataType, string fileName)
		{
			switch (dataType)
			{
				case DataType.Configuration:
					return Path.Combine(PathSettings.DeviceConfigsDirectory, fileName);
				case DataType.UserConfiguration:
					return Path.Combine(PathSettings.UserPreferencesDirectory, fileName);
				case DataType.Language:
					return Path.Combine(PathSettings.LanguagesDirectory, fileName);
			}
			throw new ArgumentException("No file folder for data type " + dataType);
		}
	}
}
