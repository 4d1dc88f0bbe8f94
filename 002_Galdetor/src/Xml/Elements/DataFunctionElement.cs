/*
 * Maps the function child of a config entry: byte and bit index, expression, function number,
 * argument, invert flag and value format as XML attributes. Bit index and function number default
 * to -1 and are written only when set; invert is written only together with a bit index.
 */
using System;
using Galdetor.Xml.Elements;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	public class DataFunctionElement
	{
		/// <summary>
		/// ByteIndex has no ShouldSerialize method, so -1 is written when no byte was given.
		/// </summary>
		private int byteIndex = -1;
		private int bitIndex = -1;
		private String mathExpression;
		private int functionNumber = -1;
		private String format;
		private String functionArgument;
		private bool invert;

		[XmlAttribute("byte")]
		public int ByteIndex {
			get {
				return byteIndex;
			}
			set {
				byteIndex = value;
			}
		}

		[XmlAttribute("bit")]
		public int BitIndex {
			get {
				return bitIndex;
			}
			set {
				bitIndex = value;
			}
		}

		public bool ShouldSerializeBitIndex() {
			return (bitIndex != -1);
		}
		
		[XmlAttribute("expression")]
		public String MathExpression {
			get {
				return mathExpression;
			}
			set {
				mathExpression = value;
			}
		}

		[XmlAttribute("number")]
		public int FunctionNumber {
			get {
				return functionNumber;
			}
			set {
				functionNumber = value;
			}
		}

		public bool ShouldSerializeFunctionNumber() {
			return (functionNumber != -1);
		}
		
		[XmlAttribute("argument")]
		public String FunctionArgument {
			get {
				return functionArgument;
			}
			set {
				functionArgument = value;
			}
		}
		
		[XmlAttribute("invert")]
		public bool Invert {
			get {
				return invert;
			}
			set {
				invert = value;
			}
		}

		public bool ShouldSerializeInvert() {
			// This is tied to the bit index rather than to the flag, so invert="false" is still
			// written for any element with a bit index.
			return (bitIndex != -1);
		}
		
		[XmlAttribute("format")]
		public String ValueFormat {
			get {
				return format;
			}
			set {
				format = value;
			}
		}
	}
}
