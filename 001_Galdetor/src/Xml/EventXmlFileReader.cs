/*
 * Turns an events XML file into an EventsModel. The file is deserialized into its root element,
 * then each event element becomes an AnalysisEvent added in document order. The events file names
 * a separate data file through its "file.name" property, which is resolved against the events
 * file's own folder. A missing file raises FileNotFoundException, and a deserialization failure
 * raises XmlException.
 */
using Galdetor.Model;
using Galdetor.Xml.Elements;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Galdetor.Xml
{
    public class EventXmlFileReader : GaldetorXmlReader
    {
        public EventXmlFileReader() : base()
        {
        }

        public EventsModel ReadXmlEventFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                // The directory is taken from the events file path so that the data file name
                // inside it can be relative.
                EventsFileRootElement eventsRootElement = ReadXmlEventsRoot(GetXmlTextReader(filePath));
                return ParseEventsRootElement(eventsRootElement, System.IO.Path.GetDirectoryName(filePath));
            }
            else
            {
                throw new FileNotFoundException();
            }
        }

        private EventsFileRootElement ReadXmlEventsRoot(System.IO.TextReader xmlReader)
        {
            EventsFileRootElement eventsRootElement = null;
            XmlSerializer xmlRootSerializer = new XmlSerializer(typeof(EventsFileRootElement));

            try
            {
                eventsRootElement = xmlRootSerializer.Deserialize(xmlReader) as EventsFileRootElement;
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception; the finally block closes
                // the reader on both paths.
                throw new XmlException("Could not deserialize xml stream: " + xmlReader.ToString(), ex);
            }
            finally 
            {
                xmlReader.Close();
            }

            return eventsRootElement;
        }

        private EventsModel ParseEventsRootElement(EventsFileRootElement eventsFileRootElement, string dirPath)
        {
            // Path.Combine returns an absolute name unchanged; a relative one is joined to the
            // folder, e.g. C:\data with run1.xml gives C:\data\run1.xml.
            string dataFileName = eventsFileRootElement.Properties.GetPropertyValue("file.name");

            EventsModel eventsFile = new EventsModel(System.IO.Path.Combine(dirPath, dataFileName));

            foreach (EventElement eventElement in eventsFileRootElement.EventModel.Events)
            {
                AnalysisEvent analysisEvent = new AnalysisEvent(eventElement.Time, eventElement.State, eventElement.Name);
                eventsFile.AddEvent(analysisEvent);
            }
            
            return eventsFile;
        }
    }
}
