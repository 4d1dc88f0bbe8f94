using System;

namespace Galdetor.Data {
    /// <summary>
    /// The ExocModelIdentifier comprises the protocol number and boiler code. Because not always all three
    /// boiler codes are in use the public facing module number (as shown on the boiler screen and used to refer to a
    /// particular boiler type) will sometimes differ from the ExocModelIdentifier.
    /// </summary>
    public class BoilerTypeBase {
        /* identifier of the exoc message header */
        private int boilerId; /* boiler id in dalrodex-mode consists of 2 bytes: boiler type encoded in the high byte and boiler_code in the low byte */
        private int manufacturerNr;
        private uint boilerCode;
        private int protocolNumber;
        private string baseConfigFileName;

        public int BoilerId {
            get { return boilerId; }
        }

        public uint BoilerCode {
            get { return boilerCode; }
        }

        public int ManufacturerNr {
            get { return manufacturerNr; }
        }

        public int ProtocolNumber {
            get { return protocolNumber; }
        }

        internal string BaseConfigFileName {
            get { return baseConfigFileName; }
        }

        public virtual string Description {
            get {
                return String.Format("ProtocolNumber={0}, ManufacturerNr={1}, BoilerCode={2}", ProtocolNumber, ManufacturerNr, BoilerCode);
            }
        }

        public BoilerTypeBase(int protocolNumber, int manufacturerNr, uint boilerCode, string baseConfigFileName) {
            this.protocolNumber = protocolNumber;
            this.manufacturerNr = manufacturerNr;
            this.boilerCode = boilerCode;
            // Protocol in the high byte and code in the low byte. For example, protocol 2 with
            // code 5 gives 2*256+5 = 517. Codes above 255 run into the protocol part.
            this.boilerId = protocolNumber * 256 + (int) boilerCode;
            this.baseConfigFileName = baseConfigFileName;
        }
    }
}
