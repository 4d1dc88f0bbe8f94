/*
 * Records live sample data to files while recording runs. Each SAMPLE model change copies new rows
 * from the model cache's sample models into a binary or XML writer. The file is saved when it is
 * opened and whenever at least a minute of sample time has passed since the last successful save.
 * A new file starts with the first row, on a new day, and after 90000 samples. Start sets the
 * target; Stop saves, resets the state and reports any files that had to go to the temp folder.
 * Listeners learn of opened and saved files through the property service.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Service;
using Galdetor.Model;
using Galdetor.Xml;
using FileInfo = Galdetor.Data.FileInfo;

namespace Galdetor.IO
{
	public class SampleFileControl : IModelListener
	{
		private FileCompressor fileCompressor;
		private PropertyService propertyService;
		private BoilerIdentifierBuilder boilerIdentifierBuilder;
		private FileInfo fileInfo;
		private Stream sampleStream;
		private ISampleFileWriter sampleFileParser;
		private DataFile dataFile;
		/// <summary>
		/// Time of the last row handed to the writer. Null means nothing has been written yet,
		/// which makes BufferSampleData take the models from the cache and open the first file.
		/// </summary>
		private DateTime? lastRowElementTime;
		/// <summary>
		/// Sample time of the last row covered by a successful save; it drives the one-minute save
		/// interval.
		/// </summary>
		private DateTime? lastRowElementSaveTime;
		private string streamFilePath;
		private int samplesInFile;
	    /// <summary>
	    /// Rows per file before a new file is started.
	    /// </summary>
	    private static int MAX_FILE_SAMPLE_COUNT = 90000;
		/// <summary>
		/// False while rows are buffered but not yet saved. SaveAndClose skips saving when this is
		/// true and no compression is wanted.
		/// </summary>
		private bool isDataWritten;
		private DateTime recordingStart;
		/// <summary>
		/// Files that were saved to the temp folder because the intended path failed; Stop reports
		/// them and starts a new list.
		/// </summary>
		private List<string> temporarySampleFiles = new List<string>();
		
		/// <summary>
		/// Taken by BufferSampleData around all of its file handling.
		/// </summary>
		protected object myLock = new object();
		
		public SampleFileControl(PropertyService propertyService,BoilerIdentifierBuilder boilerIdentifierBuilder)
		{
			this.propertyService = propertyService;
			this.boilerIdentifierBuilder = boilerIdentifierBuilder;
			this.fileCompressor = new FileCompressor();
		}

		/// <summary>
		/// Closes any open stream without saving. The recording start time set here filters out
		/// older rows. With no file name and no data file, listeners get a FILE_INFO notification
		/// carrying the file info, which may be null.
		/// </summary>
		public void Start(DataFile newDataFile, FileInfo newFileInfo)
		{
			CloseFileStream();
			fileInfo = newFileInfo;
			dataFile = newDataFile;
			recordingStart = DateTime.Now;
			if (fileInfo == null || fileInfo.FileName == null)
			{
				if (dataFile == null)
				{
					// Action : turned off from the file saving
					propertyService.NotifyPropertyListeners(Property.FILE_INFO, fileInfo);
				}
			}
		}

		/// <summary>
		/// Saves pending rows first, then clears all per-recording state so the next Start begins
		/// with a new first file.
		/// </summary>
		public void Stop()
		{
			SaveAndClose();
			CloseFileStream();
			samplesInFile = 0;
			lastRowElementTime = null;
			lastRowElementSaveTime = null;
			sampleFileParser = null;
			fileInfo = null;
			streamFilePath = null;
			dataFile = null;
			if (temporarySampleFiles.Count > 0)
			{
				propertyService.NotifyPropertyListeners(Property.FILE_WRITTEN_TO_TEMP, temporarySampleFiles);
				temporarySampleFiles = new List<string>();
			}
		}
		
		public void OnModelChangeEvent(ModelIdentifier modelIdentifier)
		{
			if (ModelIdentifier.SAMPLE.Equals(modelIdentifier))
			{
				BufferSampleData();
			}
		}
		
		private void BufferSampleData()
		{
			lock(myLock)
			{
			  	// Until the first row is written, the file takes the boiler's models as they are
			  	// now: the sample models come with the first sample, and the identification may
			  	// come after recording started.
			  	if (lastRowElementTime == null)
			  	{
			  		IModelCache modelCache = ApplicationExpert.Instance.ModelCache;
			  		dataFile.DataModels = modelCache.GetDataModels(ModelIdentifier.SAMPLE);
			  		dataFile.IdentificationModels = modelCache.GetDataModels(ModelIdentifier.IDENTIFICATION);
			  		// Returns before touching the stream; the next SAMPLE event tries again.
			  		if (dataFile.DataModels.Length == 0)
			  		{
			  			return;
			  		}
			  	}
			  	// Reopens the current file for read/write while still letting others read it. With
			  	// no file yet the open fails silently and sampleStream stays null.
			  	LockFileStream();
			  	bool saveSampleFile = false;
			  	// Rows are walked in the order the first model's table gives its keys; each key is
			  	// a file time.
			  	foreach (long rowKey in dataFile.DataModels[0].TableRows.Keys)
			  	{
			  		bool rowDataFound = false;
			  		foreach (DataModel dataModel in dataFile.DataModels)
			  		{
			  			// Stops at the first key missing from any non-empty model, so a row is
			  			// written only once every device has it; the remaining keys wait for a
			  			// later event.
			  			if (!dataModel.TableRows.ContainsKey(rowKey) && dataModel.TableRows.Count != 0)
			  			{
			  				rowDataFound = true;
			  				break;
			  			}
			  		}
			  		if (rowDataFound)
			  		{
			  			break;
			  		}
			  		DateTime rowDateTime = DateTime.FromFileTime(rowKey);
			  		// Rows from before the current recording started are skipped.
			  		if (rowDateTime < recordingStart)
			  		{
			  			continue;
			  		}
			  		// A new file starts for the first row, for a row on a later calendar day than
			  		// the last one, or once 90000 samples are in the current file.
			  		if ((lastRowElementTime == null) || (lastRowElementTime.Value.Date < rowDateTime.Date) ||
			  		    (samplesInFile >= MAX_FILE_SAMPLE_COUNT))
			  		{
			  			SaveAndClose();
			  			CloseFileStream();		
			  			// The name is stamped with the current time, except the first file, which
			  			// uses the first row's time; a row at 14:07 gives a suffix ending in
			  			// _1407.
			  			streamFilePath = CreateFilePath(DateTime.Now);
			  			if (lastRowElementTime == null)
			  			{
			  				streamFilePath = CreateFilePath(rowDateTime);
			  			}
			  			OpenFileStream(streamFilePath);
			  			CreateFileWriter();
			  			saveSampleFile = true;
			  			samplesInFile = 0;
			  		}
			  		// Only rows newer than the last written one are added, so rows already written
			  		// on an earlier event are not added twice.
			  		if (lastRowElementTime == null || lastRowElementTime.Value < rowDateTime)
			  		{
			  			if (lastRowElementTime != null)
			  			{
			  				// Asks for a save when nothing has been saved yet or at least one
			  				// minute of sample time lies between the last saved and the last
			  				// written row. With the last save at 10:00:00, a last row at 10:00:59
			  				// does not save, but one at 10:01:00 does.
			  				if ((lastRowElementSaveTime == null) ||
			  				    (Math.Abs((lastRowElementTime.Value - lastRowElementSaveTime.Value).TotalMinutes) >= 1))
			  				{
			  					saveSampleFile = true;	
			  				}
			  			}
			  			foreach (DataModel dataModel in dataFile.DataModels)
			  			{
			  				// Empty models add nothing; each non-empty model adds its row for this
			  				// key under its own device.
			  				if (dataModel.TableRows.Count != 0) 
			  				{
			  					sampleFileParser.AddRow(dataModel.DeviceIdentifier, rowDateTime, dataModel.TableRows[rowKey]);
			  				}
			  			}	
			  			isDataWritten = false;
			  			samplesInFile++;
			  			lastRowElementTime = rowDateTime;
			  		}
			  	}
			  	if (saveSampleFile && sampleStream != null)
			  	{
			  		// Save closes the stream because closeStream is true; isDataWritten becomes
			  		// true only when saving worked.
			  		isDataWritten = sampleFileParser.Save(sampleStream, true);
			  		if (isDataWritten)
			  		{
			  			lastRowElementSaveTime = lastRowElementTime;
			  		}
			  	}
			  	// Reopens the file that Save just closed, so it stays held open between events.
			  	LockFileStream();
			}
		}
		
		private void SaveAndClose()
		{
			// Without file info (saving switched off, or after Stop) there is no file to save.
			bool compress = fileInfo != null && fileInfo.FileType.Equals(FileType.CompressedSampleFileType);
		    // Saves only when a writer and a file path exist. Compression forces a save even when
		    // isDataWritten is already true.
		    if (sampleFileParser != null && streamFilePath != null && (!isDataWritten || compress))
			{	
		    	string savedFilePath;
		    	// If saving to the intended path fails, the same rows are saved under the same
		    	// file name in the system temp folder; a success there is remembered for Stop's
		    	// report.
		    	if (!TrySaveAndClose(sampleStream, streamFilePath, compress, out savedFilePath))
		      	{
		        	string filePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(streamFilePath));
		        	OpenFileStream(filePath);
		        	if (TrySaveAndClose(sampleStream, filePath, compress, out savedFilePath)) 
		        	{
		          		temporarySampleFiles.Add(savedFilePath);
		        	}
		        	sampleFileParser = null;
		        	samplesInFile = 0;
		        	CloseFileStream();
		      	}
		      	// Marked as written even when both attempts fail, so a later SaveAndClose does not
		      	// retry these rows.
		      	isDataWritten = true;
		    }
		}
		
		/// <summary>
		/// Saves through the writer into sampleStream and closes it. When compression is asked for,
		/// it writes a file with the compressed-sample extension and deletes the uncompressed one,
		/// ignoring a failed delete. Success needs the save to work and, if required, the
		/// compression too; then listeners get FILE_INFO for the saved path with the flag true,
		/// whereas CreateFileWriter sends false when a file opens.
		/// </summary>
		private bool TrySaveAndClose(Stream fileStream, string filePath, bool compressionRequired, out string savedFilePath)
		{
			bool result = false;
			bool compressionDone = false;
			savedFilePath = filePath;
			result = sampleFileParser.Save(sampleStream, true);
			if (result)
			{
				CloseFileStream();
				if (compressionRequired)
				{
					string compressedFilePath = Path.ChangeExtension(filePath, FileType.CompressedSampleFileType.Extension);
					compressionDone = fileCompressor.CompressFile(filePath, compressedFilePath);
					if (compressionDone)
					{
						savedFilePath = compressedFilePath;
						try
						{
							File.Delete(filePath);
						}
						catch {}
					}
				}
			}
			bool ok = result && (compressionRequired == compressionDone);
			if (ok)
			{
				propertyService.NotifyPropertyListeners(Property.FILE_INFO, new FileInfo(fileInfo.FileType, savedFilePath, true));
			}
			return ok;
		}
		
		private void LockFileStream()
		{
			CloseFileStream();
			try
			{
				sampleStream = new FileStream(streamFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
			}
			catch {}
		}
		
		/// <summary>
		/// Sets sampleStream to null even when closing throws, so that stream is not used again;
		/// the exception still propagates.
		/// </summary>
		private void CloseFileStream()
		{
			if (sampleStream != null)
			{
				try 
				{
					sampleStream.Close();
					sampleStream.Dispose();
				}
				finally 
				{
					sampleStream = null;
				}
			}
		}
		
		/// <summary>
		/// Creates the file or truncates an existing one. Any failure is swallowed and leaves
		/// sampleStream unchanged.
		/// </summary>
		private void OpenFileStream(string filePath)
		{
			try 
			{
				sampleStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
			}
			catch {}
		}
		
		/// <summary>
		/// A new writer for the file just opened; the rows of the file before it are not written
		/// again. The temp-folder fallback keeps the writer it has.
		/// </summary>
		private void CreateFileWriter()
		{
			// Only the binary sample type gets the binary writer; every other type, the compressed
			// one included, gets the XML writer.
			if (fileInfo.FileType.Equals(FileType.BinSampleFileType))
			{
				sampleFileParser = new SampleBinaryFileWriter(dataFile, boilerIdentifierBuilder);
			}
			else
			{
				sampleFileParser = new SampleXmlFileParser(dataFile, boilerIdentifierBuilder);
			}
			//Action : File stream opened
			propertyService.NotifyPropertyListeners(Property.FILE_INFO, new FileInfo(fileInfo.FileType, streamFilePath, false));
		}
		
		/// <summary>
		/// Joins the directory and base name from the file info, a _yyyyMMdd_HHmm stamp and the
		/// extension, adding a leading dot if it is missing. The compressed type is written with
		/// the plain sample extension and changes extension only when compressed at save time.
		/// </summary>
		private string CreateFilePath(DateTime fileDateTime)
		{
			string fileName = Path.GetFileNameWithoutExtension(fileInfo.FileName);
			string directoryName = Path.GetDirectoryName(fileInfo.FileName);
			fileName += fileDateTime.ToString("_yyyyMMdd'_'HHmm");
			string fileExtension = fileInfo.FileType.Extension;
			if (fileInfo.FileType == FileType.CompressedSampleFileType)
			{
				fileExtension = FileType.SampleFileType.Extension;
			}
			if (!fileExtension.StartsWith("."))
			{
				fileExtension = "." + fileExtension;
			}
			return Path.Combine(directoryName, fileName) + fileExtension;
		}
	}
}
