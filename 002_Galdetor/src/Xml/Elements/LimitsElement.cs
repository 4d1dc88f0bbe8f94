/*
 * Maps a limits element with a minimum and a maximum, each as a numeric value, a text id number
 * and a text. The values are kept as attribute strings and converted through Utils by the double
 * properties. The text ids and texts are written only when set, meaning above -1 or not null.
 */
using System.Xml.Serialization;
using Galdetor.Data;
using Galdetor.Xml.Elements;

namespace Galdetor.Xml.Elements
{
    public class LimitsElement
    {
        [XmlAttribute("min")]
        public string _MinimumValue { get; set; }
        public double MinimumValue
        {
            get { return Utils.ToDouble(_MinimumValue, -1); }
            set { _MinimumValue = Utils.ToString(value); }
        }

        [XmlAttribute("min.nr")]
        public int MinimumNumber { get; set; }
        public bool ShouldSerializeMinimumNumber()
        {
            return (MinimumNumber > -1);
        }
        [XmlAttribute("min.txt")]
        public string MinimumText { get; set; }
        public bool ShouldSerializeMinimumText()
        {
            return (MinimumText != null);
        }

        [XmlAttribute("max")]
        public string _MaximumValue { get; set; }
        public double MaximumValue
        {
            get { return Utils.ToDouble(_MaximumValue, -1); }
            set { _MaximumValue = Utils.ToString(value); }
        }

        [XmlAttribute("max.nr")]
        public int MaximumNumber { get; set; }
        public bool ShouldSerializeMaximumNumber()
        {
            return (MaximumNumber > -1);
        }
        [XmlAttribute("max.txt")]
        public string MaximumText { get; set; }
        public bool ShouldSerializeMaximumText()
        {
            return (MaximumText != null);
        }

        public LimitsElement()
        {
            // Text ids start at -1 so they are left out of the XML unless set. The values go
            // through the setters, so the strings hold Utils.ToString(-1).
            this.MinimumNumber = -1;
            this.MinimumValue = -1;
            this.MaximumNumber = -1;
            this.MaximumValue = -1;
        }

        public LimitsElement(double minimumValue, double maximumValue)
            : this()
        {
            // The text ids start at -1 from the default constructor, so this constructor does not
            // write min.nr and max.nr.
            this.MinimumValue = minimumValue;
            this.MaximumValue = maximumValue;
        }

        public LimitsElement Clone()
        {
            // The initializer runs after the default constructor and overwrites its values. The
            // values are copied through the double properties, so the clone's strings are the
            // Utils conversion of the parsed numbers, not the original text.
            LimitsElement newLimitsElement = new LimitsElement()
            {
                MaximumNumber = this.MaximumNumber,
                MaximumText = this.MaximumText,
                MaximumValue = this.MaximumValue,
                MinimumNumber = this.MinimumNumber,
                MinimumText = this.MinimumText,
                MinimumValue = this.MinimumValue
            };
            return newLimitsElement;
        }
    }
}
