using System.Xml;
using System.Xml.Schema;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// The type of an attribute when parsing.
	/// </summary>
	public enum AttributeType
	{
		/// <summary>
		/// Value 0, so an unset AttributeType reads as NullType.
		/// </summary>
		NullType,
		TextType,
		NumberType,
		/// <summary>
		/// The kind of the attribute is not known (no element gives it); it yields no text.
		/// </summary>
		UNDEFINED
	}
}
