/*
 * Root of a language XML file: a name attribute, a flat list of text entries and an optional
 * checksum. ToDictionary turns the text entries into a lookup from numeric id to text.
 */
using System;
using Galdetor.Xml.Elements;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
    [XmlRoot("language")]
    public class LanguageRootElement
    {
        /// <summary>
        /// Null until a checksum element is read or set.
        /// </summary>
        private ChecksumElement checksumElement;
        private List<TextElement> m_textItems;
        private string m_name;

        public LanguageRootElement()
        {
            // Starting with an empty list lets ToDictionary run on a fresh instance; the Texts
            // setter can still replace it with null.
            m_textItems = new List<TextElement>();
        }

        [XmlElement("text")]
        public List<TextElement> Texts
        {
            get { return m_textItems; }
            set { m_textItems = value; }
        }

        [XmlAttribute("name")]
        public String Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        [XmlElement("checksum", typeof(ChecksumElement))]
        public ChecksumElement Checksum {
            get { return checksumElement; }
            set { checksumElement = value; }
        }

        public Dictionary<int, string> ToDictionary()
        {
            Dictionary<int, string> result = new Dictionary<int, string>();
            foreach (TextElement e in m_textItems)
            {
                int id = 0;
                // Ids that are not integers are skipped silently. Example: ids "10", "x", "010"
                // add 10, skip "x", then throw on "010", since it also parses to 10.
                if (Int32.TryParse(e.Id, out id))
                {
                    if (!result.ContainsKey(id)) {
                        result.Add(id, e.Value);
                    }
                    else {
                        throw new ArgumentException("Found double text ID in language file: " + e.Id);
                    }
                }
            }

            return result;
        }
    }
}
