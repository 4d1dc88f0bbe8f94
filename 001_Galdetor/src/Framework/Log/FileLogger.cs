/*
 * Appends log lines to a text file under the user application directory, and once the file grows
 * past the size limit it moves it to a single ".old" archive. Each Log call opens, appends and
 * closes the file, and any I/O error is discarded, so logging never throws to the caller.
 */
using System;
using Galdetor.IO;
using System.IO;

namespace Galdetor.Framework.Log {
	public class FileLogger : AbstractLogger {
		
		private string fileName;

		public string FileName {
			get {
				return fileName;
			}
			set {
				this.fileName = value;
			}
		}

        private int FileCount = 1; 

		private string sourceName;

		// Maximum file size = 50MB
		private const int MAX_FILE_SIZE = 50000000;

		public FileLogger(string sourceName) {
            this.sourceName = sourceName;
			this.fileName = string.Format(PathSettings.UserApplicationDirectory + 
                                          @"\pcservicetoollog.txt");
		}

        /// <summary>
        /// Leaves fileName null, so FileName must be set before logging; until then each write
        /// fails inside the try and is dropped.
        /// </summary>
        public FileLogger() { }

		public void Log(LogMessage logMessage) {
			Log(logMessage.LogLevel, logMessage.Message, null);
		}

        /// <summary>
        /// Deletes the log file if it exists; errors such as a locked file are ignored.
        /// </summary>
        public void ClearLog()
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch { }
        }

		protected override void Log(LogLevel logLevel, Object message, Exception exception) {
			StreamWriter sw = null;
			try {
				FileInfo fileInfo = new FileInfo(fileName);
				// if the current file has surpassed 50MB and the file exists,
				// archive the current log file and create a new one.
				if(fileInfo.Exists && fileInfo.Length > MAX_FILE_SIZE) {
					// An older archive is deleted first because File.Move fails when the target
					// exists, so only one previous file is kept.
					string newArchiveFileName = string.Format(fileName + ".old");
					if(File.Exists(newArchiveFileName)) {
						File.Delete(newArchiveFileName);
					}
					File.Move(fileName, newArchiveFileName);
					this.FileCount++;
				}

				DateTime now = DateTime.Now;
				
				sw = File.AppendText(fileName);
				sw.WriteLine(string.Format("{0}: {1}: {2}:{3}: {4}", logLevel, sourceName, now.ToString(), now.Millisecond, message));
				sw.Close();
			} catch(Exception) {
                
			}
			sw = null;
		}

		
	}
}
