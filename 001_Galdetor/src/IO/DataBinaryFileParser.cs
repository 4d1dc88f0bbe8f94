/*
 * Base for the binary data file reader and writer, holding the boiler identifier builder and one
 * Zalsarel message factory that the subclass methods share. GetCommand picks the command value
 * that tags messages of a model kind, so the reader and writer agree on it.
 */
using Galdetor.Communication.Zalsarel;
using Galdetor.Data;

namespace Galdetor.IO
{
    public abstract class DataBinaryFileParser
    {
        protected BoilerIdentifierBuilder boilerIdentifierBuilder;

        // A ZalsarelMessageFactory for all parsers.
        protected ZalsarelMessageFactory zalsarelMessageFactory = new ZalsarelMessageFactory();

        public DataBinaryFileParser(BoilerIdentifierBuilder boilerIdentifierBuilder)
        {
            this.boilerIdentifierBuilder = boilerIdentifierBuilder;
        }

        /// <summary>
        /// Any model other than SAMPLE or IDENTIFICATION maps to READ_EPROM_BLOCK.
        /// </summary>
        protected ZalsarelProtocol.COMMAND GetCommand(ModelIdentifier modelIdentifier)
        {
            ZalsarelProtocol.COMMAND command = ZalsarelProtocol.COMMAND.READ_EPROM_BLOCK;
            if (modelIdentifier.Equals(ModelIdentifier.SAMPLE))
            {
                command = ZalsarelProtocol.COMMAND.SAMPLES;
            }
            else if (modelIdentifier.Equals(ModelIdentifier.IDENTIFICATION))
            {
                command = ZalsarelProtocol.COMMAND.IDENTIFICATION;
            }

            return command;
        }
    }
}
