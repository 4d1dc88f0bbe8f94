/*
 * GetResponseDataLength walks the list that GetElements returns and adds a fixed byte count for
 * each command, chosen by the command's MessageType text. Unlike the CANopen configuration, ERROR
 * and FAILURE read separate sections here.
 */
using System;
using Galdetor.Data;
using Galdetor.Xml.Elements.RalviniaConfigurationElements;
using System.Collections.Generic;
using Galdetor.Communication.Ralvinia;

namespace Galdetor.IO
{
    /// <summary>
    /// Reads the Ralvinia command lists from a parsed configuration, one list per data type.
    /// </summary>
    public class RalviniaConfigurationFile
    {
        private RalviniaConfigurationRootElement ralviniaConfigurationRootElement;

        public RalviniaConfigurationFile(RalviniaConfigurationRootElement ralviniaConfigurationRootElement)
        {
            this.ralviniaConfigurationRootElement = ralviniaConfigurationRootElement;
        }

        /// <summary>
        /// Returns null for data types that have no section here, such as BOILER_CONFIG_NR.
        /// </summary>
        public List<RalviniaCommandElement> GetElements(DataType dataType)
        {
            // Each case returns the command list of one section of the root element.
            switch (dataType)
            {
                case DataType.SAMPLE:
                    return ralviniaConfigurationRootElement.SampleElement.RalviniaCommandElements;
                case DataType.PARAMETER:
                    return ralviniaConfigurationRootElement.ParameterElement.RalviniaCommandElements;
                case DataType.IDENTIFICATION:
                    return ralviniaConfigurationRootElement.IdentificationElement.RalviniaCommandElements;
                case DataType.ERROR:
                    return ralviniaConfigurationRootElement.ErrorElement.RalviniaCommandElements;
                case DataType.FAILURE:
                    return ralviniaConfigurationRootElement.FailureElement.RalviniaCommandElements;
                case DataType.COUNTER:
                    return ralviniaConfigurationRootElement.CounterElement.RalviniaCommandElements;
            }

            return null;
        }

        /// <summary>
        /// Parses each MessageType string case-insensitively, so "ot" and "OT" both match, and a
        /// name outside the enum throws ArgumentException. DATALOG adds 44, OT and OTLIKE each add
        /// 2, and any other type adds nothing. For example, two OT commands and one DATALOG command
        /// give 48.
        /// </summary>
        public int GetResponseDataLength(DataType dataType)
        {
            int dataLength = 0;
            foreach (RalviniaCommandElement commandElement in GetElements(dataType))
            {
                RalviniaProtocol.MessageType messageType = (RalviniaProtocol.MessageType)Enum.Parse(typeof(RalviniaProtocol.MessageType), commandElement.MessageType, true);
                switch (messageType)
                {
                    case RalviniaProtocol.MessageType.DATALOG:
                        dataLength += 44;
                        break;
                    case RalviniaProtocol.MessageType.OT:
                        dataLength += 2; // OT value and OT index
                        break;
                    case RalviniaProtocol.MessageType.OTLIKE:
                        dataLength += 2; // OT value and OT index
                        break;
                }
            }

            return dataLength;
        }
    }
}
