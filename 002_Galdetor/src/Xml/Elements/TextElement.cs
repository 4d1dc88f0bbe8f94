/*
 * One text entry of a language file, with id and value as strings;
 * LanguageRootElement.ToDictionary parses the id as an integer key.
 */
using System;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
    public class TextElement
    {
        private String m_id;
        private String m_value;

        public TextElement()
        {}

        [XmlAttribute("id")]
        public String Id
        {
            get{ return m_id; }
            set{ m_id = value; }
        }

        [XmlAttribute("value")]
        public String Value
        {
            get{ return m_value; }
            set{ m_value = value; }
        }
    }
}
