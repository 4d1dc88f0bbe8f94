/*
 * Maps each data type to its list of CANopen SDO elements from an already parsed configuration
 * root, and sums the byte sizes of those elements. GetElements is the single lookup, and both
 * length methods iterate its result. Each element's size comes from its explicit Length or, when
 * that is zero, from the size CANopenProtocol gives for its data type.
 */
using System;
using System.Collections.Generic;
using Galdetor.Xml.Elements.CANopenConfigurationElements;
using Galdetor.Communication.CANopen;
using Galdetor.Data;

namespace Galdetor.IO
{
    public class CANopenConfigurationFile
    {
        private CANopenRootElement canopenRootElement;
        private CANopenProtocol canopenProtocol;

        public CANopenConfigurationFile(CANopenRootElement canopenRootElement)
        {
            this.canopenRootElement = canopenRootElement;
            canopenProtocol = new CANopenProtocol();
        }

        /// <summary>
        /// ERROR and FAILURE share one section. A data type with no case here gets a new empty
        /// list, so both length methods return 0 for it.
        /// </summary>
        public List<CANopenSDOelement> GetElements(DataType dataType)
        {
            switch (dataType)
            {
                case DataType.SAMPLE:
                    return canopenRootElement.SampleElement.ListOfSDOelements;
                case DataType.PARAMETER:
                    return canopenRootElement.ParameterElement.ListOfSDOelements;
                case DataType.IDENTIFICATION:
                    return canopenRootElement.IdentificationElement.ListOfSDOelements;
                case DataType.ERROR:
                case DataType.FAILURE:
                    return canopenRootElement.ErrorElement.ListOfSDOelements;
                case DataType.COUNTER:
                    return canopenRootElement.CounterElement.ListOfSDOelements;
                case DataType.BOILER_CONFIG_NR:
                    return canopenRootElement.BoilerConfigNrElement.ListOfSDOelements;
            }

            return new List<CANopenSDOelement>();
        }

        /// <summary>
        /// Adds up the full size of all entries: each element counts its per-entry size times
        /// MaxCount, or counts once when MaxCount is 0. For example MaxCount 4 with Length 0 and a
        /// two-byte type adds 8, while MaxCount 0 with Length 6 adds 6.
        /// </summary>
        public int GetModelDataLength(DataType dataType)
        {
            int dataLength = 0;
            foreach (CANopenSDOelement sdoElement in GetElements(dataType))
            {
                if (sdoElement.MaxCount != 0)
                {
                    if (sdoElement.Length != 0)
                    {
                        dataLength += sdoElement.MaxCount * sdoElement.Length;
                    }
                    else if (sdoElement.Length == 0)
                    {
                        dataLength += sdoElement.MaxCount * CANopenProtocol.GetDatatypeSize(sdoElement.Type);
                    }
                }
                else if (sdoElement.Length != 0)
                {
                    dataLength += sdoElement.Length;
                }
                else if (sdoElement.Length == 0)
                {
                    dataLength += CANopenProtocol.GetDatatypeSize(sdoElement.Type);
                }
            }

            return dataLength;
        }

        /// <summary>
        /// Uses the same per-entry sizing as GetModelDataLength but ignores MaxCount, so each
        /// element counts exactly once and the sum is the size of a single record.
        /// </summary>
        public int GetSingleErrorLength(DataType dataType)
        {
            int dataLength = 0;
            foreach (CANopenSDOelement sdoElement in GetElements(dataType))
            {
                if (sdoElement.Length != 0)
                {
                    dataLength += sdoElement.Length;
                }
                else if (sdoElement.Length == 0)
                {
                    dataLength += CANopenProtocol.GetDatatypeSize(sdoElement.Type);
                }
            }

            return dataLength;
        }
    }
}
