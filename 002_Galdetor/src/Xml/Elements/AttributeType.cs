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
		NumberType
	}
}
