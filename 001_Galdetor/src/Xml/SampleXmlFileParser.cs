/*
 * Collects sample rows per device and writes them out as a data XML file. The constructor builds a
 * root element from the given DataFile, clears the data arrays of its SAMPLE models and indexes
 * those models by device. AddRow appends to the model of the matching device, and Save serializes
 * the whole root to a stream.
 */
using Galdetor.Data;
using Galdetor.IO;
using Galdetor.Xml.Elements;
using System;
using System.Collections.Generic;

namespace Galdetor.Xml
{
    public class SampleXmlFileParser : DataXmlFileParser, ISampleFileWriter
    {
        private DataFileRootElement dataFileRootElement;
        private Dictionary<DeviceIdentifier, DataModelElement> sampleDataModelElements = new Dictionary<DeviceIdentifier, DataModelElement>();

        public SampleXmlFileParser(DataFile dataFile, BoilerIdentifierBuilder boilerIdentifierBuilder)
            : base(boilerIdentifierBuilder)
        {
            this.dataFileRootElement = CreateDataFileRootElement(dataFile);
            foreach (DataModelElement dataModelElement in dataFileRootElement.GetDataModelElements(ModelIdentifier.SAMPLE))
            {
                dataModelElement.DataArray = new List<DataArrayElement>();
                // Dictionary.Add throws if the DataFile holds two SAMPLE models for the same
                // device.
                sampleDataModelElements.Add(dataModelElement.GetDeviceIdentifier(), dataModelElement);
            }
        }

        public void AddRow(DeviceIdentifier deviceIdentifier, DateTime dateTime, byte[] rowData)
        {
            // A device without a SAMPLE model in the DataFile makes the indexer throw
            // KeyNotFoundException.
            sampleDataModelElements[deviceIdentifier].AddRow(DateTimeHelper.ConvertDateTime(dateTime), rowData);
        }

        public bool Save(System.IO.Stream stream, bool closeStream)
        {
            bool result = false;

            try
            {
                // Any exception during saving is swallowed and shows only as a false result.
                result = SaveXmlDataRoot(stream, dataFileRootElement, closeStream);
            }
            catch {}
     
            return result;
        }
    }
}
