/*
 * Loads a key-to-text lookup for the current UI culture from a zip archive named Translations.pat
 * in the given assembly folder. The constructor scans the archive for an entry whose file name
 * carries an LCID after an underscore, and falls back to en-US when no entry fits. The chosen XML
 * entry is extracted into memory and parsed into the dictionary. Lookups return the stored text,
 * or the key itself when no entry exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Ionic.Zip;

namespace SyveVex
{

    public class Translations
    {
        private string m_filename;
        private const string tagDSTranslations = "DSTranslations";
        private const string tagTranslations = "Translations";
        private const string tagKey = "Key";
        private const string tagValue = "Value";

        /// <summary>
        /// Holds the first value read for each key; later duplicates are ignored by
        /// readTranslation.
        /// </summary>
        private Dictionary<string, string> m_dictionary = new Dictionary<string, string>();

        public Translations(string assemblyPath)
        {
            m_filename = Path.Combine(assemblyPath, "Translations.pat");
            loadTranslationFile(CultureInfo.CurrentUICulture);
        }

        public bool hasKey(string key)
        {
            return m_dictionary.ContainsKey(key);
        }

        public string get(string key)
        {
            if (m_dictionary.ContainsKey(key))
            {
                return m_dictionary[key];
            }
            // Returning the key lets untranslated strings still show readable text.
            return key;
        }

        private void loadTranslationFile(CultureInfo curCulture)
        {
            m_dictionary.Clear();
            using (ZipFile zip = ZipFile.Read(m_filename))
            {
                string file = selectTranslationFileFromZip(zip, curCulture);
                if (file == null)
                {
                    // The en-US fallback uses the same matching, so an "en" or other English entry
                    // also qualifies.
                    file = selectTranslationFileFromZip(zip, new CultureInfo("en-US"));
                }
                if (file != null)
                {
                    MemoryStream mem = new MemoryStream();
                    zip[file].Extract(mem);
                    // Extraction leaves the stream at its end, so it must be rewound before the
                    // XML reader parses it.
                    mem.Seek(0, SeekOrigin.Begin);
                    loadTranslationFile(mem);
                } else
                {
                    // The dictionary then stays empty and every get call returns its key
                    // unchanged.
                    MessageBox.Show("No Translation found - English should be available", "Error in Translation");
                }
            }
        }

        /// <summary>
        /// Loads the translation entries from the stream
        /// </summary>
        private bool loadTranslationFile(System.IO.Stream stream)
        {
            bool result = false;
            XmlReader textReader = null;
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                textReader = XmlReader.Create(stream);
                if (textReader.ReadToFollowing(tagDSTranslations))
                {
                    while (textReader.Read())
                    {
                        if (textReader.IsStartElement(tagTranslations))
                        {
                            readTranslation(textReader);
                        }
                    }
                }
                // The result is true whenever parsing finished without an exception, even if the
                // root element was absent; an exception propagates after the finally block closes
                // the reader.
                result = true;
            }
            finally
            {
                if (textReader != null)
                {
                    textReader.Close();
                }
            }
            return result;
        }

        private void readTranslation(XmlReader reader)
        {
            string key = null;
            string value = null;
            // Reads until the closing Translations element, so Key and Value may appear in either
            // order; an entry missing either one adds nothing.
            while (reader.Read())
            {
                if (reader.IsStartElement(tagKey))
                {
                    key = reader.ReadString();
                }
                else if (reader.IsStartElement(tagValue))
                {
                    value = reader.ReadString();
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == tagTranslations)
                {
                    if (key != null && value != null &&
                        !m_dictionary.ContainsKey(key))
                    {
                        m_dictionary.Add(key, value);
                    }
                    // Stopping here hands control back to the outer loop at the next sibling
                    // element.
                    break;
                }
            }
        }

        private string selectTranslationFileFromZip(ZipFile zip, CultureInfo curCulture)
        {
            string file = null;
            CultureInfo candidateCultureInfo = null;
            foreach(ZipEntry zipEntry in zip)
            {
                int lcid = getLCID(zipEntry.FileName);
                if (lcid != 0)
                {
                    // An LCID that the system does not recognise makes this constructor throw,
                    // which aborts the whole load.
                    CultureInfo cultureInfo = new CultureInfo(lcid);
                    if (lcid == curCulture.LCID)
                    {
                        file = zipEntry.FileName;
                        break;
                    }
                    else if (candidateCultureInfo == null || 
                        (!candidateCultureInfo.IsNeutralCulture && cultureInfo.IsNeutralCulture))
                    {
                        if (cultureInfo.TwoLetterISOLanguageName == curCulture.TwoLetterISOLanguageName)
                        {
                            file = zipEntry.FileName;
                            candidateCultureInfo = cultureInfo;
                        }
                    }
                }
            }
            return file;
        }

        private int getLCID(string xmlFilename)
        {
            int lcid = 0;
            // For "Texts_1031.xml" the name becomes "Texts_1031", and the part after the first
            // underscore parses to 1031; any text that fails to parse yields 0.
            string file = Path.GetFileNameWithoutExtension(xmlFilename);
            int index = file.IndexOf("_");
            if (index >= 0)
            {
                int.TryParse(file.Substring(index + 1).Trim(), out lcid);
            }
            return lcid;
        }
    }
}
