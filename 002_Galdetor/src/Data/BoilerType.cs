/*
 * Describes one boiler type as a BoilerTypeBase plus a parameter type, and derives the config file
 * name and the display name from that parameter type. Both constructors pass the base fields on
 * and then call Initialize. Initialize stores the parameter type and builds the file name by
 * appending "_P" and the number to the base config file name. Equality and hashing rest on
 * BoilerId, which the base computes from protocol number and boiler code, together with the
 * parameter type.
 */
using System;
using Galdetor.Data;

namespace Galdetor.Data
{
    public class BoilerType : BoilerTypeBase {
        /// <summary>
        /// Named protocol numbers. Passed as protocolNumber, such a value becomes the high byte of
        /// BoilerId, so 3 with boiler code 5 gives 3 * 256 + 5 = 773.
        /// </summary>
        public const byte ZALSAREL_PROTOCOL_NR = 1;
        public const byte AVANTA_PROTOCOL_NR = 2;
        public const byte MCBA_PROTOCOL_NR = 3;
        public const byte SIEMENSBSB_PROTOCOL_NR = 4;
        public const byte RALVINIA_PROTOCOL_NR = 5;
        public const byte CANOPEN_PROTOCOL_NR = 6;

        public const int ZALSAREL_MANUFACTURER_NR = 11;

        private ushort parameterType; // 1, 2 or 3

        /** file name, not including directory */
        private string fileName;

        /* name */
        private string name;

        public string Name {
            get {
                return name;
            }
            set {
                // Only the display name changes here; FileName keeps the value that Initialize
                // derived.
                name = value;
            }
        }

        public ushort ParameterType {
            get {
                return parameterType;
            }
        }

        public string FileName {
            get {
                return fileName;
            }
        }

        public override string Description {
            get {
                return String.Format("Name={0}, FileName={1}, {2}", Name, FileName, base.Description);
            }
        }

        public BoilerType(int protocolNumber, int manufacturerNr, byte boilerCode, String fileName, byte parameterType)
            : base(protocolNumber, manufacturerNr, boilerCode, fileName) {
            Initialize(parameterType);
        }

        public BoilerType(BoilerTypeBase boilerTypeBase, ushort parameterType)
            : base(boilerTypeBase.ProtocolNumber, boilerTypeBase.ManufacturerNr, boilerTypeBase.BoilerCode, boilerTypeBase.BaseConfigFileName) {
            Initialize(parameterType);
        }

        /// <summary>
        /// Hash depends on the boiler id and parameter type, which Equals compares, so equal
        /// objects hash alike.
        /// </summary>
        public override int GetHashCode() {
            // Example: BoilerId 773 with parameter type 2 gives 773 ^ (2 << 16) = 773 ^ 131072 =
            // 131845.
            return BoilerId ^ (parameterType << 16);
        }

        public override bool Equals(object obj) {
            // Objects of different runtime types are never equal, even a BoilerType and a subclass
            // with the same id.
            if (obj == null || !(obj.GetType().Equals(this.GetType()))) {
                return false;
            }
            // BoilerTypeBase does not override Equals, so this is reference identity: the same
            // object is equal without comparing fields.
            if (base.Equals(obj)) {
                return true;
            }
            BoilerType boilerType = (BoilerType) obj;
            if (this.BoilerId == boilerType.BoilerId && this.parameterType == boilerType.parameterType) {
                return true;
            }
            return false;
        }

        private void Initialize(ushort parameterType) {
            this.parameterType = parameterType;
            // A null base config file name leaves both FileName and Name null.
            this.fileName = this.GetBoilerConfigName(parameterType);
            this.name = this.fileName;
        }

        private String GetBoilerConfigName(int parameterType) {
            String result = null;
            if (this.BaseConfigFileName != null) {
                // Example: base name "boiler" with parameter type 2 gives "boiler_P2".
                result = this.BaseConfigFileName + "_P" + parameterType;
            }
            return result;
        }
    }
}
