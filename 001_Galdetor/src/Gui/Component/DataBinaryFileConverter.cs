/*
 * Converts each listed data file (rlm, sample or binary, chosen by its extension) into an XML data
 * file saved beside it, and deletes the source once the save succeeds. It is meant to run on a
 * BackgroundWorker. Each file advances the progress twice, once after reading and validation and
 * once after saving, and each report carries a LogMessage for the UI. A failure in one file
 * becomes a warning and the loop moves on to the next file. Readers, models and the dictionary are
 * taken from the ApplicationExpert singleton when the converter is constructed.
 */
namespace Galdetor.Gui.Component
{
	using System;
	using System.ComponentModel;
	using System.IO;

	using Galdetor.Configuration;
	using Galdetor.Data;
	using Galdetor.Framework;
	using Galdetor.Framework.Log;
	using Galdetor.Gui.Component;
	using Galdetor.IO;
	using Galdetor.Language;
	using Galdetor.Model;
	using Galdetor.Xml;

	using LogMessage = Galdetor.Framework.Log.LogMessage;
	/// <summary>
	/// Converts bin data files to xml (sample or rlm) data files.
	/// </summary>
	public class DataBinaryFileConverter
	{
		/// <summary>
		/// Reads sample XML files, and also writes every converted file, whatever its source type.
		/// </summary>
		private DataXmlFileParser dataXmlFileParser;
		private RlmFileReader rlmFileReader;
		private ILog logger;
		private ConfigurationCache configurationCache;
		private BoilerIdentifierBuilder boilerIdentifierBuilder;
		private ApplicationModel applicationModel;
		private LanguageDictionary languageDictionary;
		/// <summary>
		/// Creates an instance of the <code>DataBinaryFileConverter</code> class.
		/// </summary>
		/// <param name="logger">The logger to report to.</param>
		public DataBinaryFileConverter(ILog logger)
		{
			this.logger = logger;
			ApplicationExpert appExpert = ApplicationExpert.Instance as ApplicationExpert;
			boilerIdentifierBuilder = appExpert.BoilerIdentifierBuilder;
			applicationModel = appExpert.ModelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;
			languageDictionary = appExpert.LanguageDictionary;
			// Each converter builds its own ConfigurationCache from the shared file manager and
			// dictionary; every boiler identifier that is read is passed through it before its
			// HasConfiguration flag is checked.
			configurationCache = new ConfigurationCache(appExpert.FileManager, appExpert.LanguageDictionary);
			dataXmlFileParser = new DataXmlFileParser(boilerIdentifierBuilder);
			rlmFileReader = new RlmFileReader(applicationModel, boilerIdentifierBuilder);
		}
		/// <summary>
		/// Converts all files stylewise.
		/// Applies .rlm file type to rlm bin files, and .smp file type to others.
		/// </summary>
		/// <param name="filePaths">Array of full paths to each file to convert.</param>
		/// <param name="backgroundWorker">The background worker thread sending the conversion progress.</param>
		public void ConvertFiles(string[] filePaths, BackgroundWorker backgroundWorker)
		{
			// Stays null unless an exception escapes the loop, so the final 100% report carries
			// either nothing or that error.
			Galdetor.Framework.Log.LogMessage resultLogMessage = null;
			try
			{
				// Each file takes two progress steps, read and then save. For 4 files each step is
				// 100 / 8 = 12.5, so after truncation to int the reports go 12, 25, 37, 50 and so
				// on; with no files the loop never runs and only the final 100 is reported.
				float maxValuePerFile = 100 / (float)(filePaths.Length * 2);
				float currentValue = 0;
				foreach (string filePath in filePaths)
				{
					DataFile dataFile = null;
					LogMessage logMessage = null;
					Exception exception = null;
					if (!backgroundWorker.CancellationPending)
					{
						try
						{
							logMessage = new LogMessage(LogLevel.INFO, languageDictionary.GetText(DICTIONARY_TAG.TEXT_READING_FILE) + " " + filePath);
							backgroundWorker.ReportProgress((int)currentValue, logMessage);
							logMessage = null;
							// The reader is chosen by a case-insensitive extension match; anything
							// that is neither rlm nor sample is read as a binary file.
							if (filePath.ToUpper().EndsWith(FileType.RlmFileType.Extension.ToUpper()))
							{
								dataFile = rlmFileReader.ReadRlmFile(filePath);
							}
							else if (filePath.ToUpper().EndsWith(FileType.SampleFileType.Extension.ToUpper()))
							{
								dataFile = dataXmlFileParser.ReadXmlDataFile(filePath);
								// Files from the XML parser get the application model attached
								// here, while the rlm reader already received it in its
								// constructor.
								dataFile.ApplicationModel = applicationModel;
							}
							else
							{
								string warning = null;
								DataBinaryFileReader reader = new DataBinaryFileReader(boilerIdentifierBuilder);
								// A non-null warning is only a partial problem: the file is still
								// converted, and the warning travels with the first progress
								// report.
								dataFile = reader.ReadDataFile(filePath, ref warning);
								if (warning != null)
								{
									logMessage = new LogMessage(LogLevel.WARNING, "An problem was encountered while reading: " + filePath + ". " + languageDictionary.GetText(DICTIONARY_TAG.TEXT_CAUSE) + " " + warning);
								}
							}
							// Both checks below throw into the catch, so an unknown boiler or
							// invalid data skips the save for this file while the loop continues.
							this.configurationCache.UpdateBoilerIdentification(dataFile.BoilerIdentifier);
							if (!dataFile.BoilerIdentifier.HasConfiguration)
							{
								throw new Exception(languageDictionary.GetText(DICTIONARY_TAG.TEXT_UNKNOWN_BOILER_FOUND));
							}
							if (!dataFile.IsValid())
							{
								throw new Exception("The data was not valid.");
							}
						}
						catch (Exception exc)
						{
							// Recording the exception makes the save block below skip this file;
							// its message replaces any read warning.
							exception = exc;
							logMessage = new LogMessage(LogLevel.WARNING, languageDictionary.GetText(DICTIONARY_TAG.TEXT_COULD_NOT_CONVERT_FILE) + " \"" + filePath + "\" " + languageDictionary.GetText(DICTIONARY_TAG.TEXT_CAUSE) + " " + exc.Message);
						}
					}
					else
					{
						logMessage= new LogMessage(LogLevel.INFO, languageDictionary.GetText(DICTIONARY_TAG.TEXT_CANCELLED));
						break;
					}
					currentValue += maxValuePerFile;
					if (currentValue > 100)
					{
						currentValue = 100;
					}

					// First step for this file, carrying the read warning or failure, if any;
					// logMessage is then cleared so the second report carries only the save
					// result.
					backgroundWorker.ReportProgress((int)currentValue, logMessage);
					logMessage = null;

					if (exception == null)
					{
						if (!backgroundWorker.CancellationPending)
						{
							if (dataFile != null)
							{
								// Sample data is always saved in the compressed sample type; other
								// model types keep the type FileType maps them to, and the source
								// extension is replaced to match.
								FileType saveFileType = FileType.GetFileType(dataFile.FileType.ModelIdentifier);
								if (saveFileType.ModelIdentifier == ModelIdentifier.SAMPLE)
								{
									saveFileType = FileType.CompressedSampleFileType;
								}
								string saveFilePath = Path.ChangeExtension(filePath, saveFileType.Extension);
								try
								{
									dataFile.FileType = saveFileType;
									if (this.dataXmlFileParser.SaveXmlDataFile(dataFile, saveFilePath))
									{
										logMessage = new LogMessage(LogLevel.INFO, languageDictionary.GetText(DICTIONARY_TAG.TEXT_CREATED) + " " + Path.GetFileName(saveFilePath));
										// The source is removed only after SaveXmlDataFile returns
										// true; a false return or any exception leaves it in place
										// and logs a warning.
										File.Delete(filePath);
									}
									else
									{
										throw new Exception("An error occurred while trying to save the data.");
									}
								}
								catch (Exception exc)
								{
									logMessage = new LogMessage(LogLevel.WARNING, languageDictionary.GetText(DICTIONARY_TAG.TEXT_COULD_NOT_CREATE_FILE) + " \"" + saveFilePath + "\". " + languageDictionary.GetText(DICTIONARY_TAG.TEXT_CAUSE) + " " + exc.Message);
								}
							}
						}
						else
						{
							// Cancellation noticed between reading and saving is reported at the
							// current progress and ends the loop, so this file is not saved.
							logMessage = new LogMessage(LogLevel.INFO, languageDictionary.GetText(DICTIONARY_TAG.TEXT_CANCELLED));
							backgroundWorker.ReportProgress((int)currentValue, logMessage);
							break;
						}
					}
					// The second step is taken even for files that failed to read, so progress
					// still advances through the whole list.
					currentValue += maxValuePerFile;
					if (currentValue > 100)
					{
						currentValue = 100;
					}
					backgroundWorker.ReportProgress((int)currentValue, logMessage);
				}
			}
			catch (Exception exc)
			{
				resultLogMessage = new Galdetor.Framework.Log.LogMessage(LogLevel.ERROR, exc.Message);
			}
			finally
			{
				// Always runs, so the worker gets a final 100% report whether the loop completed,
				// broke on cancel or threw.
				backgroundWorker.ReportProgress(100, resultLogMessage);
			}
		}
	}
}
