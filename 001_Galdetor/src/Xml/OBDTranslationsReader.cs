using System;
using System.IO;
using System.Security.Cryptography; // AES encryption
using System.Text;
using System.Xml.Serialization;
using Galdetor.Data;
using Galdetor.Xml.OBDTranslations;

namespace Galdetor.Xml
{
    /// <summary>
    /// Reads fault-code translation files, which are either plain UTF-8 XML or marked by a header
    /// and AES-encrypted.
    /// </summary>
    class OBDTranslationsReader : GaldetorXmlReader
    {
        #region Encryption related

        /// <summary>
        /// Compared byte for byte as ASCII. The version byte follows it directly and is not part of
        /// the header.
        /// </summary>
        private const string header = "<This file is encrypted>\n";
        
        /// <summary>
        /// 16 bytes gives AES-128; key and iv must keep lengths that AesManaged accepts.
        /// </summary>
        private byte[] key = { 0x00, 0x00, 0x00, 0x00,
                               0x00, 0x00, 0x00, 0x00,
                               0x00, 0x00, 0x00, 0x00,
                               0x00, 0x00, 0x00, 0x00 };
                               
        private byte[] iv = { 0x00, 0x00, 0x00, 0x00,
                              0x00, 0x00, 0x00, 0x00,
                              0x00, 0x00, 0x00, 0x00,
                              0x00, 0x00, 0x00, 0x00 };

        #endregion

        public OBDTranslationsReader()
            : base()
        {
        }

        /// <summary>
        /// Translates the language name to the filename
        /// </summary>
        /// <param name="languageName"></param>
        /// <returns>string filename (OBD version of xml file)</returns>
        public string GetFileName(LanguageName languageName)
        {
            switch (languageName)
            {
                case LanguageName.NL:
                    return "Rendalix_Obd_Translations_NL.xml";
                case LanguageName.EN:
                    return "Rendalix_Obd_Translations_GB.xml";
                case LanguageName.FR:
                    return "Rendalix_Obd_Translations_FR.xml";
                case LanguageName.DE:
                    return "Rendalix_Obd_Translations_DE.xml";
                case LanguageName.IT:
                    return "Rendalix_Obd_Translations_IT.xml";
                case LanguageName.ES:
                    return "Rendalix_Obd_Translations_ES.xml";
                case LanguageName.HU:
                    return "Rendalix_Obd_Translations_HU.xml";
                case LanguageName.CS:
                    return "Rendalix_Obd_Translations_CZ.xml";
                case LanguageName.PL:
                    return "Rendalix_Obd_Translations_PL.xml";
                case LanguageName.TR:
                    return "Rendalix_Obd_Translations_TR.xml";
                case LanguageName.SR:
                    return "Rendalix_Obd_Translations_SP.xml";
                case LanguageName.RU:
                    return "Rendalix_Obd_Translations_RU.xml";
                default:
                    // Any LanguageName that has no case above throws, so a newly added language
                    // needs a matching file name here.
                    throw new ArgumentException("Cannot determine filename for language: " +
                        Enum.GetName(typeof(LanguageName), languageName) + ".");
            }
        }

        /// <summary>
        /// Reads the "OBD translation xml file" based upon path
        /// </summary>
        public TranslationsElement GetTranslations(string fileName)
        {
            TranslationsElement translations = null;

            // Read the file, decipher when necessary 
            if (File.Exists(fileName))
            {
                string text = string.Empty;
 
                byte[] cipherText = File.ReadAllBytes(fileName);

                // Only the header prefix and the version byte are read here; the rest of the file
                // is left alone.
                int encryptedVersion = GetEncryptedVersion(cipherText);
                if (encryptedVersion == 0)
                {
                    // unencrypted OBD translation files
                    text = Encoding.UTF8.GetString(cipherText);
                }
                else if (encryptedVersion == 1)
                {
                    // encrypted OBD translation files
                    int index = header.Length + 1;
                    // The header plus the version byte are skipped. For example, a 1000-byte file
                    // with a 25-byte header leaves 974 cipher bytes starting at offset 26.
                    int length = cipherText.Length - header.Length - 1;
                    byte[] cipherText2 = new byte[length];
                    Array.Copy(cipherText, index, cipherText2, 0, length);

                    text = Decrypt(cipherText2);
                }
                else
                {
                    // might happen if unknown encryption
                    throw new System.Xml.XmlException("Could not read OBD language xml file because encryption is of a newer version ");
                }

                // Now parse whichever text we have, depending on the file version
                using (System.IO.TextReader xmlReader = new System.IO.StringReader(text))
                {
                    // Parse errors are rethrown with the file name; the original exception is kept
                    // as the inner exception.
                    try
                    {
                        XmlSerializer xmlRootSerializer = new XmlSerializer(typeof(TranslationsElement));
                        translations = xmlRootSerializer.Deserialize(xmlReader) as TranslationsElement;
                    }
                    catch (Exception ex)
                    {
                        // Add filename to the exception
                        throw new System.Xml.XmlException("Could not deserialize OBD language xml file: " + fileName, ex);
                    }
                }
            }

            // Return the root object of the file
            return translations;
        }

        /// <summary>
        /// Check if this is an encrypted XML file that we can read/understand
        /// This function should always exist in future versions of this file and read the first few lines of the file to know which one it is
        /// </summary>
        /// <param name="cipherText"></param>
        /// <returns>0 is unencrypted; 1 encrypted and known; any other value encrypted but not supported</returns>
        private int GetEncryptedVersion(byte[] cipherText)
        {
            // Files shorter than header plus one byte, or with any differing byte, count as plain
            // text.
            byte[] buf = Encoding.ASCII.GetBytes(header);

            // error checks
            if (cipherText.Length < (buf.Length + 1))
            {
                // cipherText is too short to hold the header and a version
                return 0;
            }

            for (int i = 0; i < buf.Length; i++)
            {
                if (buf[i] != cipherText[i])
                {
                    // version is unencrypted (version 0)
                    return 0;
                }
            }

            // version might be encrypted, followed by a version number
            return cipherText[buf.Length];
        }

        private string Decrypt(byte[] cipherText)
        {
            // An empty payload, such as a file holding only the header and version, ends up here.
            if ((cipherText == null) || (cipherText.Length <= 0))
            {
                throw new ArgumentNullException("cipherText");
            }

            // Argument names refer to the fields because this method has no such parameters.
            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException("key");
            }

            if (iv == null || iv.Length == 0)
            {
                throw new ArgumentNullException("iv");
            }

            AesManaged aesAlg = null;
            string plainText = null;

            try
            {
                aesAlg = new AesManaged();
                {
                    aesAlg.Key = key;
                    aesAlg.IV = iv;
                }

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream cipherStream = new MemoryStream(cipherText))
                {
                    // Wrong key or corrupt data shows up as a CryptographicException during the
                    // read, which GetTranslations does not wrap.
                    using (CryptoStream csDecrypt = new CryptoStream(cipherStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt, Encoding.UTF8))
                        {
                            // Read the decrypted bytes from the decrypting stream and place them in a string.
                            plainText = srDecrypt.ReadToEnd();
                        }
                    }
                }            
            }
            finally
            {
                // Clear the AesManaged object.
                if (aesAlg != null)
                {
                    // Clear releases the key material held by the algorithm object even when
                    // decryption throws.
                    aesAlg.Clear();
                }            
            }

            return plainText;
        }
    }
}
