/*
 * Computes a CRC-16 over the text of an XML file with its checksum element taken out, writes that
 * checksum back into the text, and checks a stored value against a fresh one. Every path first
 * strips the checksum element with RemoveChecksumElement, so the stored value never feeds its own
 * calculation. The text is then encoded, as Windows-1252 in the legacy variant or UTF-8 in the
 * second, and the bytes are folded through CalculateChecksum. The verify methods accept a value
 * that matches either encoding.
 */
using Galdetor.Data;
using Galdetor.Xml.Elements;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Galdetor.IO {
    /// <summary>
    /// XmlChecksumTool designed to be working with the XML-Dalrodex-Tool. 
    /// </summary>
    public class XmlChecksumTool {
        private const string NewLine = "\r\n";

        public XmlChecksumTool() {
        }

        /* legacy */
        public UInt16 CalculateXmlChecksum(String xmlText) {
            xmlText = RemoveChecksumElement(xmlText);
            byte[] resultsBytes = Encoding.GetEncoding("Windows-1252").GetBytes(xmlText.ToCharArray());
            UInt16 polynome = 0xA001;

            // Length - 1 keeps the read-ahead in CalculateChecksum inside the array. For "<a/>"
            // the bytes of "<a/" are folded in and ">" is only read ahead. Empty text throws,
            // since the first byte is read before the loop.
            return CalculateChecksum(resultsBytes, 0, resultsBytes.Length - 1, polynome);
        }

        public UInt16 CalculateXmlChecksum2(String xmlText) {
            xmlText = RemoveChecksumElement(xmlText);
            // This differs from the legacy variant only in the byte encoding, so ASCII-only text
            // gives the same result from both.
            byte[] resultsBytes = Encoding.UTF8.GetBytes(xmlText.ToCharArray());
            UInt16 polynome = 0xA001;

            return CalculateChecksum(resultsBytes, 0, resultsBytes.Length - 1, polynome);
        }

        public string AddOrReplaceChecksumElement(string xmlText, UInt16 checksum) {
            xmlText = RemoveChecksumElement(xmlText);
            /* add string before <dalrodex element: */
            int lastIndex = xmlText.LastIndexOf('<');
            // The two-space indent, decimal value and CRLF match the pattern RemoveChecksumElement
            // looks for. A later call therefore replaces this element instead of adding a second
            // one.
            xmlText = xmlText.Insert(lastIndex, "  <checksum value=\"" + checksum + "\" />" + XmlChecksumTool.NewLine);
            return xmlText;
        }

        public Boolean VerifyChecksum(String filePath, UInt16 checksum) {
            Boolean result = false;
            String xmlText = File.ReadAllText(filePath, Utils.GetEncoding(filePath));
            xmlText = RemoveChecksumElement(xmlText);
            int calculatedChecksum = CalculateXmlChecksum(xmlText);
            if (calculatedChecksum == checksum) {
                result = true;
            }
            else {
                // Falls back to the UTF-8 variant so that files checksummed either way verify.
                calculatedChecksum = CalculateXmlChecksum2(xmlText);
                if (calculatedChecksum == checksum) {
                    result = true;
                }
                else {
                    result = false;
                }
            }        
            return result;
        }

        public Boolean VerifyChecksumByString(String xmlString, UInt16 checksum)
        {
            Boolean result = false;
            String xmlText = xmlString;
            xmlText = RemoveChecksumElement(xmlText);
            int calculatedChecksum = CalculateXmlChecksum(xmlText);
            if (calculatedChecksum == checksum) {
                result = true;
            }
            else {
                calculatedChecksum = CalculateXmlChecksum2(xmlText);
                if (calculatedChecksum == checksum) {
                    result = true;
                }
                else {
                    result = false;
                }
            }        
            return result;
        }

        
        /// <summary>
        /// CRC-16 with start value 0xFFFF: it shifts right and XORs polynome 0xA001 whenever a 1
        /// bit drops out. Carriage returns, line feeds and spaces are skipped, so reindenting the
        /// XML leaves the checksum unchanged. The array must hold at least startIndex + length + 1
        /// bytes, because the next byte is read ahead after each step.
        /// </summary>
        public static UInt16 CalculateChecksum(byte[] content, int startIndex, int length, UInt16 polynome) {
            int iLSB;
            int j;
            int index = startIndex;
            UInt16 b = (UInt16)(content[index] & 0xff);
            UInt16 crc = 0xffff;

            for (int i = 0; i < length; i++) {
                char character = (char)content[index];
                if (character != '\r' && character != '\n' && character != ' ') {
                    crc = (UInt16)(crc ^ b);
                    for (j = 0; j < 8; j++) {
                        iLSB = crc & 1;
                        crc = (UInt16)((crc >> 1) & 0x7fff);
                        if ((iLSB & 1) == 1) {
                            crc = (UInt16)(crc ^ polynome);
                        }
                    }
                }
                b = (UInt16)(content[++index] & 0xff);
            }

            return crc;
        }

        /* checksum element must be removed in order to compare a fresh calculated checksum with the current
         * checksum (otherwise the checksum value in the xml-file itself will influence the result..  */
        private string RemoveChecksumElement(String xmlText) {

            /* Remove checksum element: */
            string result = null;
            Regex regex = new Regex("  <checksum value=\\\"\\d*\\\" \\/>");
            // Regex.Match finds only the first occurrence. Its Captures holds that one match, or
            // nothing when there is none, so the loop runs at most once. Replace then removes
            // every copy of that exact text followed by CRLF.
            Match match = regex.Match(xmlText);
            foreach (Capture capture in match.Captures) {
                result = capture.Value;
                xmlText = xmlText.Replace(result + XmlChecksumTool.NewLine, String.Empty);
            }
            return xmlText;
        }
    }
}
