/*
 * Holds one configured change: a type, a section, a counter key, a key for matching duplicates,
 * and name/value entries read from an XML element and its child Entry elements. ApplyVariables
 * first substitutes placeholders in the entry values. Trigger then either adds an application or
 * command to a Revit add-in manifest, or writes the entries into an INI section as a numbered
 * group tracked by the counter key. Untrigger finds the group whose values all match, removes it
 * and shifts later groups down. Only the type "AddIndexedEntry" has any effect; any other type
 * leaves the manifest and file untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.RevitAddIns;

using System.Xml;
using System.Windows.Forms;

namespace ModIni
{
    public class Action : Object
    {
        string m_type;
        string m_section;
        string m_counter;
        string m_replaceDuplicate;
        Dictionary<string, string> m_entries;

        public string Type
        {
            get { return m_type; }
        }
        public string Section
        {
            get { return m_section; }
        }
        public string Counter
        {
            get { return m_counter; }
        }
        public string ReplaceDuplicate
        {
            get { return m_replaceDuplicate; }
        }
        public Dictionary<string, string> Entries
        {
            get { return m_entries; }
        }

        public Action()
        {
            m_type = "";
            m_section = "";
            m_counter = "";
            m_replaceDuplicate = "";
            m_entries = new Dictionary<string,string>();
        }

        public void ApplyVariables(Dictionary<string, string> variables)
        {
            // Keys are copied to a list first so the dictionary can be assigned to during the
            // loop; writing through the indexer while enumerating Keys can invalidate the
            // enumerator.
            List<string> keys = new List<string>();
            foreach (string key in m_entries.Keys)
            {
                keys.Add(key);
            }
            foreach (string key in keys)
            {
                string value = m_entries[key];
                // Each variable is applied in turn to the already-replaced text, so a later
                // variable also sees text inserted by an earlier one. For example,
                // "$ROOT$/app.dll" with $ROOT$ mapped to "/opt/x" becomes "/opt/x/app.dll".
                foreach (string ckey in variables.Keys)
                {
                    if (value.Contains(ckey))
                    {
                        value = value.Replace(ckey, variables[ckey]);
                        m_entries[key] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Adds an external application only when EAClassName and EAAssembly are present, and an
        /// external command only when ECClassName, ECAssembly and ECName are present. VendorId is
        /// optional and passed as null when absent. A new Guid is made on each call, so calling
        /// this twice adds two entries with different ids.
        /// </summary>
        public void Trigger(RevitAddInManifest manifest)
        {
            if (m_type.Equals("AddIndexedEntry", StringComparison.InvariantCultureIgnoreCase))
            {
                if (m_section.Equals("ExternalApplications", StringComparison.InvariantCultureIgnoreCase) &&
                    m_entries.ContainsKey("EAClassName") && 
                    m_entries.ContainsKey("EAAssembly"))
                {
                    string name = m_entries["EAAssembly"];
                    string assemblyLocation = m_entries["EAAssembly"];
                    Guid guid = Guid.NewGuid();
                    string fullClassName = m_entries["EAClassName"];
                    string vendorId = m_entries.ContainsKey("VendorId") ? m_entries["VendorId"] : null;
                    RevitAddInApplication extApp = new RevitAddInApplication(name, assemblyLocation, guid, fullClassName, vendorId);
                    manifest.AddInApplications.Add(extApp);
                }
                if (this.m_section.Equals("ExternalCommands", StringComparison.InvariantCultureIgnoreCase) &&
                    m_entries.ContainsKey("ECClassName") &&
                    m_entries.ContainsKey("ECAssembly") &&
                    m_entries.ContainsKey("ECName"))
                {
                    string text = m_entries["ECName"];
                    string assemblyLocation = m_entries["ECAssembly"];
                    Guid guid = Guid.NewGuid();
                    string fullClassName = m_entries["ECClassName"];
                    string vendorId = m_entries.ContainsKey("VendorId") ? m_entries["VendorId"] : null;
                    RevitAddInCommand revitAddInCommand = new RevitAddInCommand(assemblyLocation, guid, fullClassName, vendorId);
                    revitAddInCommand.Text = text;
                    if (m_entries.ContainsKey("Description"))
                    {
                        revitAddInCommand.Description = m_entries["Description"];
                    }
                    manifest.AddInCommands.Add(revitAddInCommand);
                }
            }
        }

        /// <summary>
        /// The counter holds the highest group index in use. Each entry is written as its key
        /// followed by the index, e.g. EAClassName3. When an existing group matches on the
        /// replaceDuplicate key, it is overwritten in place. Otherwise the counter is raised and a
        /// new group is written: with a counter of 2, it becomes 3 and the keys get the suffix 3.
        /// </summary>
        public void Trigger(IniWrapper iniFile)
        {
            if (m_type.Equals("AddIndexedEntry", StringComparison.InvariantCultureIgnoreCase))
            {
                int count = iniFile.ReadInt(m_section, m_counter, 0);
                // A missing counter reads as 0. Writing "0" makes sure the key exists in the
                // section before any groups are added.
                if (count == 0)
                {
                    iniFile.WriteString(m_section, m_counter, "0");
                    count = iniFile.ReadInt(m_section, m_counter, 0);
                }
                int index = FindDuplicate(iniFile, count);
                if (index < 0)
                {
                    ++count;
                    iniFile.WriteString(m_section, m_counter, count.ToString());
                    index = count;
                }
                foreach (string key in m_entries.Keys)
                {
                    string value = m_entries[key];
                    string entry = string.Format("{0}{1}", key, index);
                    iniFile.WriteString(m_section, entry, value);
                }
            }
        }

        /// <summary>
        /// Untrigger looks for one index where every entry key holds exactly this action's value.
        /// It then moves each later group down by one, deletes the highest group and decrements the
        /// counter. A missing or zero counter means there is nothing to remove.
        /// </summary>
        public void Untrigger(IniWrapper iniFile)
        {
            if (m_type.Equals("AddIndexedEntry", StringComparison.InvariantCultureIgnoreCase))
            {
                int count = iniFile.ReadInt(m_section, m_counter, 0);
                if (count == 0)
                    return;

                int lastFound = 1;
                int lastIndex = -1;
                // The search resumes just after a mismatch. If every key matches at one index,
                // lastIndex stays positive and the loop ends. If any key has no match from
                // lastFound onward, the search gives up. For example, with a count of 3, if
                // EAClassName first matches at 1 but EAAssembly first matches at 2, the search
                // restarts at 3.
                while (lastFound <= count && lastIndex <= 0)
                {
                    foreach (string key in m_entries.Keys)
                    {
                        int foundIndex = FindEntry(iniFile, key, lastFound, count);
                        if (foundIndex <= 0)
                        {
                            lastIndex = -1;
                            lastFound = count + 1;
                            break;
                        }
                        else
                        {
                            if (lastIndex <= 0)
                            {
                                lastIndex = foundIndex;
                            }
                            else if (foundIndex != lastIndex)
                            {
                                lastFound = foundIndex + 1;
                                lastIndex = -1;
                                break;
                            }
                        }
                    }
                }
                // Example: with a count of 3 and a match at 2, the index-3 values are copied into
                // the index-2 keys, the index-3 keys are deleted, and the counter becomes 2. A
                // missing source value queues its destination key for deletion instead of copying.
                if (lastIndex > 0)
                {
                    // copy down all greater indexed entries
                    List<string> keysToRemove = new List<string>();
                    for (int i = lastIndex + 1; i <= count; ++i)
                    {
                        foreach (string key in m_entries.Keys)
                        {
                            string srcEntry = string.Format("{0}{1}", key, i);
                            string dstEntry = string.Format("{0}{1}", key, i - 1);
                            string value = iniFile.ReadString(m_section, srcEntry, null);
                            if (value != null)
                            {
                                iniFile.WriteString(m_section, dstEntry, value);
                            }
                            else
                            {
                                keysToRemove.Add(dstEntry);
                            }
                        }
                    }
                    // remove last indexed entry
                    foreach (string key in m_entries.Keys)
                    {
                        string entry = string.Format("{0}{1}", key, count);
                        keysToRemove.Add(entry);
                    }
                    // The counter is written before DeleteKeys rewrites the section, so the
                    // rewrite keeps the new value; the counter key is never in keysToRemove.
                    iniFile.WriteString(m_section, m_counter, (count - 1).ToString());
                    iniFile.DeleteKeys(m_section, keysToRemove);
                }
            }
        }

        /// <summary>
        /// Any attribute that is absent keeps its empty-string default.
        /// </summary>
        protected override void xmlReadAttributes(XmlContext context, XmlReader xmlFiler)
        {
            base.xmlReadAttributes(context, xmlFiler);
            getAttribute("type", xmlFiler, ref m_type);
            getAttribute("section", xmlFiler, ref m_section);
            getAttribute("counter", xmlFiler, ref m_counter);
            getAttribute("replaceDuplicate", xmlFiler, ref m_replaceDuplicate);
        }

        /// <summary>
        /// Only Entry children with a non-empty name are stored. A repeated name makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        protected override void xmlRead(string nodeTag, XmlContext context, XmlReader xmlFiler)
        {
            if (nodeTag == "Entry")
            {
                string name = "";
                string value = "";
                getAttribute("name", xmlFiler, ref name);
                getAttribute("value", xmlFiler, ref value);
                if (!string.IsNullOrEmpty(name))
                {
                    m_entries.Add(name, value);
                }
            }
            else
            {
                base.xmlRead(nodeTag, context, xmlFiler);
            }
        }

        /// <summary>
        /// The base call writes the registered type attribute, so this class must be registered
        /// with Object.RegisterType before writing.
        /// </summary>
        protected override void xmlWriteAttributes(XmlContext context, XmlWriter xmlFiler)
        {
            base.xmlWriteAttributes(context, xmlFiler);
            xmlFiler.WriteAttributeString("type", m_type);
            xmlFiler.WriteAttributeString("section", m_section);
            xmlFiler.WriteAttributeString("counter", m_counter);
            xmlFiler.WriteAttributeString("replaceDuplicate", m_replaceDuplicate);
        }

        /// <summary>
        /// No child elements are written here, so the element carries attributes only.
        /// </summary>
        protected override void xmlWrite(XmlContext context, XmlWriter xmlFiler)
        {
            base.xmlWrite(context, xmlFiler);
        }

        /// <summary>
        /// Compares by the key named in replaceDuplicate. If that is empty or not one of the entry
        /// keys, the result is -1 and a new group is always appended.
        /// </summary>
        protected int FindDuplicate(IniWrapper iniFile, int count)
        {
            return FindEntry(iniFile, this.m_replaceDuplicate, 1, count);
        }

        /// <summary>
        /// Returns the first index from startIndex to count whose numbered key holds exactly this
        /// action's value, using a case-sensitive ordinal comparison. A missing key reads as "", so
        /// an empty expected value matches a missing key. Returns -1 when nothing matches or the
        /// key is not one of the entries.
        /// </summary>
        protected int FindEntry(IniWrapper iniFile, string entry, int startIndex, int count)
        {
            if (!string.IsNullOrEmpty(entry) && m_entries.Keys.Contains(entry))
            {
                for (int i = startIndex; i <= count; ++i)
                {
                    string expected = m_entries[entry];
                    string entryName = string.Format("{0}{1}", entry, i);
                    string value = iniFile.ReadString(m_section, entryName, "");
                    if (value.Equals(expected))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
