/*
 * Maps one selection entry: an integer value and the result it stands for, given as a text id
 * number or as literal text. Equality compares all three fields and the hash XORs them, so equal
 * elements hash alike. SelectionsElement compares its lists with this Equals.
 */
using System;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	public class SelectionElement : IEquatable<SelectionElement>
	{
		private int value;

	    /// <summary>
	    /// -1 means no result number, and such a value is not written to XML.
	    /// </summary>
	    private int resultNumber = -1;
	    private String resultText;

		public SelectionElement() {
			
		}

		public SelectionElement(int value, int resultNumber) {
			this.value = value;
			this.resultNumber = resultNumber;
		}

		#region Serialized attributes

		[XmlAttribute("value")]
		public int Value {
			get {
				return this.value;
			}
			set {
				this.value = value;
			}
		}

		[XmlAttribute("result.nr")]
		public int ResultNumber {
			get {
				return resultNumber;
			}
			set {
				resultNumber = value;
			}
		}

		/* Determines wether the attribute ResultNumber ('result.nr') is serialized to XML or not. */
		public bool ShouldSerializeResultNumber() {
			return (resultNumber > -1);
		}

		[XmlAttribute("result.txt")]
		public String ResultText {
			get {
				return resultText;
			}
			set {
				resultText = value;
			}
		}
		
		/* Determines wether the attribute ResultText ('result.txt') is serialized to XML or not. */
		public bool ShouldSerializeResultText() {
			return (resultText != null);
		}
		
		#endregion

		#region Object overrides / override required functions and Operator Overloads for IEquatable<T>

		/// <summary> 
		/// Requires that object Equals(object) is overloaded as well when overloading Equals(T).
		/// </summary>	
		public override bool Equals(object obj) {
			if ((object)this == obj)
				return true;

		    // The is test also rules out null, so the typed Equals never sees a null from here.
		    if (obj is SelectionElement && this.Equals(obj as SelectionElement))
				return true;
			
			return false;
		}
		
		public SelectionElement Clone() {
			SelectionElement result = new SelectionElement();
			result.value = value;
			result.resultNumber = this.resultNumber;
			if (this.resultText != null) {
				result.resultText = (String) this.resultText.Clone();
			}
			return result;
		}

		#endregion

		#region Implement interface IEquatable<T>

		public bool Equals(SelectionElement other)
		{
		    // Called directly with null, this throws NullReferenceException. Two null result texts
		    // count as equal.
		    if (value == other.value && resultNumber == other.resultNumber) {
		        if (resultText != null) {
		            if (resultText.Equals(other.resultText)) {
		                return true;
		            }
		        }
		        else {
		            if (other.resultText == null) {
		                return true;
		            }
		        }
		    }
		    return false;
		}

	    public override int GetHashCode()
	    {
		    if (resultText != null) {
		        // Example: value 2, result number 5 and no text give 2 ^ 5 = 7.
		        return value ^ resultNumber ^ resultText.GetHashCode();
		    }
		    return value ^ resultNumber;
	    }

	    #endregion
	}
}
