/*
 * Describes one product read from an XML element. It holds a name given at construction, a
 * product-code pattern, an add-in flag and an INI file name, plus an install path that callers set
 * afterwards. FullIniFilename joins the install path and the INI name, and matches tests a
 * concrete product code against the wildcard pattern.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace ModIni
{
    public class Product : Object
    {
        string m_name;
        string m_guid;
        bool m_installAddIn;
        string m_iniFilename;
        string m_installPath;

        public string Name
        {
            get { return m_name; }
        }
        public string Guid
        {
            get { return m_guid; }
        }
        public bool InstallAddIn
        {
            get { return m_installAddIn; }
        }
        public string IniFilename
        {
            get { return m_iniFilename; }
        }
        public string FullIniFilename
        {
            // While InstallPath is still empty, Path.Combine returns the INI name alone, so
            // "a.ini" stays "a.ini".
            get { return Path.Combine(m_installPath, m_iniFilename); }
        }
        public string InstallPath
        {
            get { return m_installPath; }
            set { m_installPath = value; }
        }

        public Product(string name)
        {
            m_name = name;
            m_guid = "";
            m_installAddIn = false;
            m_iniFilename = "";
            m_installPath = "";
        }

        /// <summary>
        /// A product's Guid may hold the wildcards '*' and '?'; braces are optional on both sides.
        /// </summary>
        public bool hasWildCardProductKey()
        {
            return m_guid.IndexOfAny(new[] { '*', '?' }) >= 0;
        }

        public bool matches(Guid productCode)
        {
            // Braces are trimmed because Guid.ToString gives the plain hyphenated form without
            // braces. After escaping, \* and \? become .* and ., so {12AB*} turns into ^12AB.*$.
            // That pattern matches a code starting with 12ab because of IgnoreCase, and any
            // hyphens have to be written into the pattern.
            string pattern = "^" + Regex.Escape(m_guid.Trim('{', '}')).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(productCode.ToString(), pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// InstallPath is not read here and keeps its value until the setter is called.
        /// </summary>
        protected override void xmlReadAttributes(XmlContext context, XmlReader xmlFiler)
        {
            base.xmlReadAttributes(context, xmlFiler);
            getAttribute("guid", xmlFiler, ref m_guid);
            getAttribute("installAddIn", xmlFiler, ref m_installAddIn);
            getAttribute("iniFilename", xmlFiler, ref m_iniFilename);
        }
    }
}
