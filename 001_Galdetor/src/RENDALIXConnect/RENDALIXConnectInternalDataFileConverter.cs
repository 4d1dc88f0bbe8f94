/*
 * Rebuilds the sample models of a data file onto one shared time grid and marks the file header as
 * modified. The grid runs from the earliest first sample to the latest last sample across all
 * devices, stepping by the shortest sampling interval. Each device's samples are then placed on
 * grid points in order, with gaps filled from earlier data or left empty. convert changes the root
 * element it is given and returns that same object. The static helpers read such a file,
 * decompressing it first when needed, and serialize a root element back to XML.
 */
namespace Galdetor.RENDALIXConnect
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    using Galdetor.Data;
    using Galdetor.IO;
    using Galdetor.Xml.Elements;

    using NLog;

    /// <summary>
    /// This is an internal data converter.
    /// It merges the sample models of each device into one timeline.
    /// </summary>
    public class RENDALIXConnectInternalDataFileConverter
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private string applicationName;
        private string applicationVersion;

        /// <summary>
        /// Initializes a new instance of the RENDALIXConnectInternalDataFileConverter class.
        /// </summary>
        public RENDALIXConnectInternalDataFileConverter(string applicationName, string applicationVersion)
        {
            this.applicationName = applicationName;
            this.applicationVersion = applicationVersion;
        }

        /// <summary>
        /// Order matters: the timeline is built from the sample models before they are removed and
        /// replaced by the rebuilt ones.
        /// </summary>
        public DataFileRootElement convert(DataFileRootElement dataFileRootElement)
        {
            DataFileRootElement convertedDataFileRootElement = dataFileRootElement;

            logger.Debug("Creating timeline ...");
            List<DataModelElement> sampleModelElements = dataFileRootElement.GetDataModelElements(ModelIdentifier.SAMPLE);
            List<DateTime> timeline = createTimeline(sampleModelElements);

            logger.Debug("Converting models ...");
            List<DataModelElement> dataModels = createDataModels(timeline, dataFileRootElement.GetDataModelElements(ModelIdentifier.SAMPLE));

            convertedDataFileRootElement.RemoveDataModels(ModelIdentifier.SAMPLE);
            foreach (DataModelElement dataModelElement in dataModels)
            {
                convertedDataFileRootElement.AddDataModelElement(dataModelElement);
            }

            changeApplicationName(convertedDataFileRootElement);

            return convertedDataFileRootElement;
        }

        /// <summary>
        /// Identify files created by RENDALIXConnect2
        /// </summary>
        /// <param name="dataFileRootElement"></param>
        /// <returns>If true, convert it</returns>
        public bool needsConverting(DataFileRootElement dataFileRootElement)
        {
            String appName = dataFileRootElement.FileHeader.GetPropertyValue("application.name");
            logger.Debug(string.Format("Data file was created using application: {0}", appName));
            return "RENDALIXConnect2".Equals(appName);
        }

        /// <summary>
        /// Every model must specify a sampling interval, or an exception is thrown. At least one
        /// model must have samples, otherwise the nullable casts below throw
        /// InvalidOperationException. Only the first and last entries are read, so each model's
        /// samples are taken to be in time order. Example: intervals of 1000 and 500 ms, an
        /// earliest start at t = 0 and a latest end at t = 2000 ms give five points 500 ms apart,
        /// both ends included.
        /// </summary>
        private List<DateTime> createTimeline(List<DataModelElement> dataModelElements)
        {
            List<DateTime> timeline = new List<DateTime>();

            int? minSamplingInterval = null;
            DateTime? minDateTime = null;
            DateTime? maxDateTime = null;

            foreach (DataModelElement dataModelElement in dataModelElements)
            {
                if (!dataModelElement.SamplingIntervalSpecified)
                {
                    throw new Exception(string.Format("ERROR: {0} {1} has no sampling interval specified",
                                                      dataModelElement.DeviceIdentifierText, dataModelElement.ModelType));
                }

                // Find shortest sampling interval
                if (null == minSamplingInterval || dataModelElement.SamplingInterval < minSamplingInterval)
                {
                    minSamplingInterval = dataModelElement.SamplingInterval;
                }

                if (0 < dataModelElement.DataArray.Count)
                {
                    DateTime time = DateTimeHelper.ParseDateTimeString(dataModelElement.DataArray[0].Id);
                    if (null == minDateTime || (time < minDateTime))
                    {
                        minDateTime = time;
                    }
                    DateTime end = DateTimeHelper.ParseDateTimeString(dataModelElement.DataArray[dataModelElement.DataArray.Count - 1].Id);
                    if (null == maxDateTime || (end > maxDateTime))
                    {
                        maxDateTime = end;
                    }
                }
                else
                {
                    logger.Warn(string.Format("WARNING: Device {0} has no samples", dataModelElement.DeviceIdentifierText));
                }
            }

            DateTime nextDate = (DateTime)minDateTime;
            while ((DateTime)maxDateTime >= nextDate)
            {
                timeline.Add(nextDate);
                nextDate = nextDate.AddMilliseconds((int)minSamplingInterval);
            }
                       
            return timeline;
        }
    
        /// <summary>
        /// Produces one output model per input, copying type, device and interval, and walks all
        /// inputs in step with the timeline. The dictionary holds, for each input position, the
        /// index of the next unused input sample. At most one input sample is used per device per
        /// grid point, and a device whose samples run out gets no further points, so outputs can be
        /// shorter than the timeline.
        /// </summary>
        private List<DataModelElement> createDataModels(List<DateTime> timeline, List<DataModelElement> inputDataModels)
        {
            List<DataModelElement> dataModels = new List<DataModelElement>();

            // Keeps track of which index in the original datamodels to read next
            Dictionary<int, int> inputDataModelsIndex = new Dictionary<int, int>();

            for (int i = 0; i < inputDataModels.Count; i++)
            {
                DataModelElement dataModel = new DataModelElement();

                dataModel.ModelType = inputDataModels[i].ModelType;
                dataModel.DeviceIdentifierText = inputDataModels[i].DeviceIdentifierText;
                dataModel.DataArray = new List<DataArrayElement>();
                dataModel.SamplingInterval = inputDataModels[i].SamplingInterval;

                dataModels.Add(dataModel);

                int startIndex = 0;
                inputDataModelsIndex[i] = startIndex;
            }

            foreach(DateTime date in timeline)
            {
                // The keys are copied first so entries can be updated inside the loop.
                foreach (int inputDataModelIndex in new List<int>(inputDataModelsIndex.Keys))
                {
                    int inputIndex = inputDataModelsIndex[inputDataModelIndex];

                    if (inputIndex != inputDataModels[inputDataModelIndex].DataArray.Count)
                    {
                        DataArrayElement dataArrayElement = inputDataModels[inputDataModelIndex].DataArray[inputIndex];

                        DateTime dataDate = DateTimeHelper.ParseDateTimeString(dataArrayElement.Id);
                        // The next sample is due, so its Id is rewritten in place to the grid time
                        // and the input element itself goes into the output. A sample between grid
                        // points lands on the later one: with a 500 ms step, a sample at 700 ms is
                        // stamped 1000 ms.
                        if (date == dataDate || date > dataDate)
                        {
                            dataArrayElement.Id = DateTimeHelper.ConvertDateTime(date);
                            inputDataModelsIndex[inputDataModelIndex]++;
                        }
                        else
                        {
                            // now < dataDate                            
                            double elapsedTime = (dataDate - date).TotalMilliseconds;

                            // A next sample within the device's interval keeps the previous
                            // data on this point; before the first sample it is a null sample.
                            if (0 < elapsedTime && dataModels[inputDataModelIndex].SamplingInterval > elapsedTime && 0 < inputIndex)
                            {
                                if (0 < inputIndex)
                                {
                                    // Copy previous inputDataModels data
                                    DataArrayElement previousDataArrayElement = inputDataModels[inputDataModelIndex].DataArray[inputIndex - 1];
                                    dataArrayElement = new DataArrayElement(DateTimeHelper.ConvertDateTime(date), previousDataArrayElement.GetDataArray());
                                }
                            }
                            else
                            {
                                // Reached for points before a device's first sample, or when the
                                // next sample is at least a full interval away.
                                dataArrayElement = new DataArrayElement(DateTimeHelper.ConvertDateTime(date), null);
                            }
                        }

                        // If data is null, translate it to the same as the previous element
                        if (null == dataArrayElement.GetDataArray())
                        {
                            int index = dataModels[inputDataModelIndex].DataArray.Count - 1;
                            if (0 <= index && null != dataModels[inputDataModelIndex].DataArray[index])
                            {
                                // The last output element's data is reused only when that element
                                // is the first one or the element before it has null data. After
                                // outputs [A, B] a null point stays null, after [null, B] it
                                // becomes B, and after [A] it becomes A.
                                if (0 == index || (0 < index && null == dataModels[inputDataModelIndex].DataArray[index - 1].GetDataArray()))
                                {
                                    dataArrayElement = new DataArrayElement(dataArrayElement.Id, dataModels[inputDataModelIndex].DataArray[index].GetDataArray());
                                }
                            }
                        }

                        dataModels[inputDataModelIndex].DataArray.Add(dataArrayElement);
                    }
                }
            }
            
            return dataModels;
        }

        private void changeApplicationName(DataFileRootElement dataFileRootElement)
        {
            List<PropertyElement> properties = dataFileRootElement.FileHeader.Properties;
            foreach (PropertyElement propertyElement in properties)
            {
                if (propertyElement.Name.Equals("application.name"))
                {
                    // e.g. "RENDALIXConnect2" becomes
                    // "RENDALIXConnect2-<name>-v<version>-modified".
                    propertyElement.Value = String.Format("{0}-{1}-v{2}-modified", propertyElement.Value, this.applicationName, this.applicationVersion);
                }
            }
            dataFileRootElement.FileHeader.Properties = properties;
        }

        /// <summary>
        /// Opens with the encoding chosen by Utils.GetEncoding and with FileShare.ReadWrite, so
        /// another process may keep the file open for writing. The caller owns the returned reader.
        /// </summary>
        public static TextReader Open(string fileName)
        {
            if (File.Exists(fileName))
            {
                Encoding encoding = Utils.GetEncoding(fileName);
                return new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), encoding);
            }
            else
            {
                throw new FileLoadException("Could not find file: " + fileName);
            }
        }

        /// <summary>
        /// Compressed sample files are first decompressed into the temp folder, under the same file
        /// name with the plain sample extension, and that copy is the one read.
        /// </summary>
        public static DataFileRootElement ReadDataFile(Galdetor.Data.FileInfo fileInfo)
        {
            string fileName = fileInfo.FileName;
            if (!File.Exists(fileName))
            {
                throw new FileLoadException("Could not find file: " + fileName);
            }

            if (FileType.CompressedSampleFileType.Equals(fileInfo.FileType))
            {
                fileName = Path.ChangeExtension(fileName, FileType.SampleFileType.Extension);
                fileName = Path.Combine(Path.GetTempPath(), Path.GetFileName(fileName));

                logger.Debug(string.Format("Decompressing {0} to {1} ...", fileInfo.FileName, fileName));
                FileCompressor fileCompressor = new FileCompressor();
                fileCompressor.DecompressFile(fileInfo.FileName, fileName);
            }

            logger.Debug(string.Format("Opening {0} ...", fileName));
            TextReader textReader = Open(fileName);
            
            logger.Debug(string.Format("Reading {0} ...", fileName));
            return ReadXmlDataRoot(textReader);
        }

        /// <summary>
        /// Deserializes the specific xml stream into the DataFileRootElement.
        /// If several DataFileRootElement objects shall be deserialized regularly
        /// it is recommended to keep the XmlSerializer object in case it is not 
        /// multithreaded.
        /// </summary>
        /// <param name="textReader">Xml source</param>
        /// <returns>Data file located in xml stream</returns>
        public static DataFileRootElement ReadXmlDataRoot(TextReader textReader)
        {
            DataFileRootElement dataFileElement = null;
            XmlSerializer serializer = new XmlSerializer(typeof(DataFileRootElement));
            XmlTextReader reader = new XmlTextReader(textReader);
            // Turning off normalization keeps attribute values and line breaks as written, and a
            // null XmlResolver keeps external references such as DTDs from being fetched.
            reader.Normalization = false;
            reader.XmlResolver = null;
            try
            {
                dataFileElement = serializer.Deserialize(reader) as DataFileRootElement;
            }
            catch (Exception e)
            {
                throw new XmlException("Could not deserialize xml stream: " + reader.ToString(), e);
            }
            finally
            {
                reader.Close();
                textReader.Close();
            }

            return dataFileElement;
        }

        /// <summary>
        /// Serializes the DataFileRootElement into the specified file.
        /// If several DataFileRootElement objects shall be serialized regularly
        /// it is recommended to keep the XmlSerializer object in case it is not 
        /// multithreaded.
        /// </summary>
        /// <param name="dataFileRootElement">Data file to serialize</param>
        /// <param name="filePath">File to write the xml to</param>
        public static void WriteXmlDataRoot(DataFileRootElement dataFileRootElement, string filePath)
        {
            // FileMode.Create replaces an existing file, and FileShare.Read lets others read it
            // while it is being written. Serialization failures are rethrown as XmlException with
            // the original as the inner exception.
            using (FileStream outputStream = File.Open(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DataFileRootElement));
                TextWriter writer = null;
                try 
                {
                    writer = new StreamWriter(outputStream);
                    serializer.Serialize(writer, dataFileRootElement);
                } 
                catch (Exception e) 
                {
                    throw new XmlException("Could not serialize to stream: " + writer, e);
                }
                finally 
                { 
                    if(null != writer) 
                    { 
                        writer.Close();
                    } 
                }
            }
        }   
    }
}
