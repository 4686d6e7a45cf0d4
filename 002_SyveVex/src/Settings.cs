/*
 * Loads a settings XML file into memory. import walks the Settings element with an XmlReader and
 * hands Drawing, Family and Parameters children to readers that fill the private fields and a
 * parameter dictionary keyed by name. The constructor then requires a "vendor" parameter and from
 * it builds the shared parameter file path under %APPDATA%\<vendor>\CADClick, creating that
 * folder. Problems are recorded through Remark instead of being thrown and are summed up in
 * IsValid, which callers should check before using other members. readFamily reads
 * PlugIn.Instance, so the plug-in must have started first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace SyveVex
{
    class Settings
    {
        public enum Detailing
        {
            Rough,
            Medium,
            Fine
        }

        public string FamilyName
        {
            get { return m_familyname; }
            set { m_familyname = value; }
        }

        public string FamilyTypeName
        {
            get { return m_familyTypeName; }
            set { m_familyTypeName = value; }
        }

        public string FamilyTemplateName
        {
            get { return m_familyTemplateName; }
        }

        public string FamilyTemplateFilename
        {
            // Appends the template extension; for example, template "Generic Model" gives "Generic
            // Model.rft".
            get { return $"{m_familyTemplateName}.rft"; }
        }

        public string ParameterFilename
        {
            get { return m_parameterFilename; }
        }

        public bool IsValid
        {
            get { return m_isValid; }
        }

        public Settings(string xmlFilename)
        {
            // The directory of the XML file is kept so that a relative drawing filename can be
            // resolved against it later.
            m_settingsPath = Path.GetDirectoryName(xmlFilename);
            m_isValid = import(xmlFilename);
            if (m_isValid)
            {
                if (m_parameters.Keys.Contains("vendor"))
                {
                    // A version of 0 or less, which includes a missing or unparsable version
                    // attribute, gives "SharedParameters.txt". Version 2 gives
                    // "SharedParameters-v2.txt".
                    string filename = (m_parameterFileVersion < 1) ? "SharedParameters.txt" : $"SharedParameters-v{m_parameterFileVersion}.txt";
                    string vendor = parameterValue("vendor", "unknown");
                    m_parameterFilename = Path.Combine(appDataPath(), vendor);
                    m_parameterFilename = Path.Combine(m_parameterFilename, "CADClick");
                    m_parameterFilename = Path.Combine(m_parameterFilename, filename);
                    // Only the folder is created here; the parameter file itself is not.
                    ensureDirectoryExists(m_parameterFilename);
                }
                else
                {
                    // A missing vendor parameter makes the settings invalid even when the XML
                    // itself was complete.
                    m_isValid = false;
                    Remark.addRemark(RemarkLevel.Error, "MissingVendor", "Parameter 'vendor' is required in the settings.xml!");
                }
            }
        }

        public string getDwgFilename(Detailing detailing)
        {
            string result = null;
            // A rooted path is used as is. A relative one is joined to the settings folder, so
            // "parts\a.dwg" next to C:\lib\settings.xml becomes C:\lib\parts\a.dwg.
            if (Path.IsPathRooted(m_dwgFilename))
            {
                result = m_dwgFilename;
            }
            else
            {
                result = Path.Combine(m_settingsPath, m_dwgFilename);
            }

            return result;
        }

        public string vendor()
        {
            return parameterValue("vendor", "");
        }

        public ParameterSettings parameter(string name)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown name.
            // parameterValue is the lookup that does not throw.
            return m_parameters[name];
        }

        public List<ParameterSettings> getParameters()
        {
            // Builds a new list, so callers can add to or remove from it without changing the
            // settings' dictionary.
            List<ParameterSettings> result = new List<ParameterSettings>();
            foreach (string key in m_parameters.Keys)
            {
                result.Add(m_parameters[key]);
            }

            return result;
        }

        private string m_settingsPath;
        private string m_dwgFilename;
        private string m_familyname;
        private string m_familyTypeName;
        private string m_familyTemplateName;
        private string m_parameterFilename;
        private bool m_isValid;
        private int m_parameterFileVersion;
        private Dictionary<string, ParameterSettings> m_parameters = new Dictionary<string, ParameterSettings>();

        // Tokens
        private const string tokenSettings = "Settings";
        private const string tokenDrawing = "Drawing";
        private const string tokenFamily = "Family";
        private const string tokenParameters = "Parameters";
        private const string tokenParameter = "Parameter";
        private const string tokenFilename = "filename";
        private const string tokenName = "name";
        private const string tokenLabel = "label";
        private const string tokenType = "type";
        private const string tokenTemplate = "template";
        private const string tokenValue = "value";
        private const string tokenVersion = "version";

        public static string appDataPath()
        {
            return Environment.GetEnvironmentVariable("APPDATA");
        }

        public static bool ensureDirectoryExists(string filename)
        {
            // CreateDirectory also creates any missing parent folders. The return value reports
            // whether the folder exists afterwards.
            string path = Path.GetDirectoryName(filename);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return Directory.Exists(path);
        }

        private bool import(string xmlFilename)
        {
            bool success = false;
            bool hasDrawing = false;
            bool hasFamily = false;
            XmlReader reader = null;
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreWhitespace = true;

                reader = XmlReader.Create(xmlFilename, settings);
                // When no Settings element exists, success stays false, and the Drawing and Family
                // checks below still add their remarks.
                if (reader.ReadToFollowing(tokenSettings))
                {
                    while (reader.Read())
                    {
                        // Success requires reaching the closing Settings tag. A truncated file
                        // ends the loop with success false, and an empty <Settings/> element has
                        // no end tag, so it also leaves success false.
                        if (isEndElement(reader, tokenSettings))
                        {
                            success = true;
                            break;
                        }
                        else
                        {
                            if (isStartElement(reader, tokenDrawing))
                            {
                                hasDrawing = true;
                                // The readers only take attributes from the current element, so a
                                // repeated Drawing or Family element overwrites the values read
                                // earlier.
                                readDrawing(reader);
                            }
                            else if (isStartElement(reader, tokenFamily))
                            {
                                hasFamily = true;
                                readFamily(reader);
                            }
                            else if (isStartElement(reader, tokenParameters))
                            {
                                readParameters(reader);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a missing file, malformed XML or a failure inside a
                // reader, becomes an Error remark named after the exception type.
                Remark.addRemark(RemarkLevel.Error, e.GetType().Name, $"Could not import Settings file: {xmlFilename}");
                success = false;
            }
            finally
            {
                if (reader != null)
                {
                    // The reader is closed whether the import finished or threw.
                    reader.Close();
                }
            }

            // These checks also run after an exception, so a failed import can leave up to three
            // Error remarks.
            if (!hasDrawing)
            {
                Remark.addRemark(RemarkLevel.Error, "SettingsIncomplete", $"Entry '{tokenDrawing}' missing in {xmlFilename}");
                success = false;
            }

            if (!hasFamily)
            {
                Remark.addRemark(RemarkLevel.Error, "SettingsIncomplete", $"Entry '{tokenFamily}' missing in {xmlFilename}");
                success = false;
            }

            return success;
        }

        private void readDrawing(XmlReader reader)
        {
            m_dwgFilename = getAttribute(reader, tokenFilename, "");
        }

        private void readFamily(XmlReader reader)
        {
            // The family name is the translated prefix followed by the name attribute. A missing
            // type becomes "Unnamed", and a missing template falls back to the template filename
            // from the application settings.
            m_familyname = PlugIn.Instance.Translations.get("BCL.FamilyPrefix") + getAttribute(reader, tokenName, "");
            m_familyTypeName = getAttribute(reader, tokenType, "Unnamed");
            m_familyTemplateName = getAttribute(reader, tokenTemplate, PlugIn.Instance.AppSettings.TemplateFilename);
        }

        private void readParameters(XmlReader reader)
        {
            // The element name and version are read first, because attributes are available only
            // while the reader is on the start element.
            string name = reader.Name;
            m_parameterFileVersion = getAttribute(reader, tokenVersion, 0);
            // An empty <Parameters/> element has no end tag. Without this return, the loop would
            // read past the Settings end tag and through the rest of the document.
            if (reader.IsEmptyElement)
            {
                return;
            }
            while (reader.Read())
            {
                if (isEndElement(reader, name))
                {
                    break;
                }
                else
                {
                    if (isStartElement(reader, tokenParameter))
                    {
                        readParameter(reader);
                    }
                }
            }
        }

        private void readParameter(XmlReader reader)
        {
            string paramName = getAttribute(reader, tokenName, "");
            string paramType = getAttribute(reader, tokenType, "text");
            string paramLabel = getAttribute(reader, tokenLabel, paramName);
            string paramValue = getAttribute(reader, tokenValue, "");

            // A Parameter element without a name is dropped without a remark.
            if (!string.IsNullOrEmpty(paramName))
            {
                addParameter(paramName, paramType, paramLabel, paramValue);
            }
        }

        private bool isStartElement(XmlReader reader, string name)
        {
            return reader.IsStartElement(name);
        }

        private bool isEndElement(XmlReader reader, string name)
        {
            // The name comparison is exact and case-sensitive.
            return reader.NodeType == XmlNodeType.EndElement && reader.Name == name;
        }

        private string getAttribute(XmlReader reader, string name, string defaultValue)
        {
            var result = reader.GetAttribute(name);
            if (result == null)
            {
                result = defaultValue;
            }
            return result;
        }

        private int getAttribute(XmlReader reader, string name, int defaultValue)
        {
            string value = reader.GetAttribute(name);
            int result = defaultValue;
            // int.TryParse sets result to 0 when it fails, so the default must be assigned again;
            // for example, version="abc" keeps the default rather than 0.
            if (value == null || !int.TryParse(value, out result))
            {
                result = defaultValue;
            }
            return result;
        }

        private bool skipToEndElement(XmlReader reader, string name)
        {
            bool success = false;
            while (reader.Read())
            {
                if (isEndElement(reader, name))
                {
                    success = true;
                    break;
                }
            }
            return success;
        }

        private void addParameter(string name, string type, string label, string value)
        {
            // The first parameter with a given name is kept; later ones only add a warning.
            if (m_parameters.ContainsKey(name))
            {
                Remark.addRemark(RemarkLevel.Warning, "DuplicateParameters", $"Parameter '{name}' was already set - second parameter ignored!");
            }
            else
            {
                // The type strings are matched case-sensitively, so "Text" is treated as unknown
                // and the parameter is dropped with a warning.
                if (type.Equals("text"))
                {
                    m_parameters.Add(name, new ParameterSettings(name, ParameterSettings.Type.Text, label, value));
                }
                else if (type.Equals("internal"))
                {
                    m_parameters.Add(name, new ParameterSettings(name, ParameterSettings.Type.Internal, label, value));
                }
                else if (type.Equals("integer"))
                {
                    m_parameters.Add(name, new ParameterSettings(name, ParameterSettings.Type.Integer, label, value));
                }
                else if (type.Equals("number"))
                {
                    m_parameters.Add(name, new ParameterSettings(name, ParameterSettings.Type.Number, label, value));
                }
                else
                {
                    Remark.addRemark(RemarkLevel.Warning, "UnknownParameterType", $"Parameter type '{type}' is unknown - parameter {name} ignored!");
                }
            }
        }

        private string parameterValue(string name, string defaultValue)
        {
            string result = defaultValue;
            // A missing name gives the default. A parameter that is present returns its own Value,
            // even an empty one.
            ParameterSettings param = m_parameters.ContainsKey(name) ? m_parameters[name] : null;
            if (param != null)
            {
                result = param.Value;
            }

            return result;
        }

    }
}
