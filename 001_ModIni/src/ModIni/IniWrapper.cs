using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace ModIni
{
    public class IniWrapper
    {
        private string m_filename;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,
        string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileSection(string section,
        string sectionInfo, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key,
        string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileInt(string section, string key,
        int def, string filePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern uint GetPrivateProfileSection(
            string lpAppName,
            IntPtr lpReturnedString,
            uint nSize,
            string lpFileName);

        /// <summary>
        /// INIFile Constructor.
        /// </summary>
        /// <PARAM name="INIPath"></PARAM>
        public IniWrapper(string INIPath)
        {
            m_filename = INIPath;
        }

        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// Section name
        /// <PARAM name="Key"></PARAM>
        /// Key Name
        /// <PARAM name="Value"></PARAM>
        /// Value Name
        public void WriteString(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, m_filename);
        }

        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// <PARAM name="Key"></PARAM>
        /// <PARAM name="defaultValue"></PARAM>
        /// <returns> value read </returns>
        public string ReadString(string Section, string Key, string defaultValue)
        {
            StringBuilder stringBuilder = new StringBuilder(255);
            int num = GetPrivateProfileString(Section, Key, "", stringBuilder, 255, m_filename);
            if (num > 0)
            {
                return stringBuilder.ToString();
            }
            return defaultValue;
        }

        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// Section name
        /// <PARAM name="Key"></PARAM>
        /// Key Name
        /// <PARAM name="Value"></PARAM>
        /// Int Value Name
        public void WriteInt(string Section, string Key, int Value)
        {
            WritePrivateProfileString(Section, Key, Value.ToString(), m_filename);
        }

        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// <PARAM name="Key"></PARAM>
        /// <PARAM name="defaultValue"></PARAM>
        /// <returns> int value read </returns>
        public int ReadInt(string Section, string Key, int defaultValue)
        {
            int value = GetPrivateProfileInt(Section, Key, defaultValue, m_filename);
            return value;
        }

        /// <summary>
        /// Clear the specified section in the INI File.
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// Section name
        /// <PARAM name="SectionInfo"></PARAM>
        /// New Info to save in the ini file
        public void ResetSection(string Section, string SectionInfo)
        {
            WritePrivateProfileSection(Section, SectionInfo, m_filename);
        }

        public void DeleteKeys(string Section, List<string> keysToRemove)
        {
            List<string> allKeys = new List<string>();
            List<string> allValues = new List<string>();
            if (GetSection(Section, allKeys, allValues) == 0)
            {
                // an empty section, or one that cannot be read whole, is left as it is
                return;
            }
            ResetSection(Section, "");
            for (int i = 0; i < allKeys.Count; ++i)
            {
                string key = allKeys[i];
                if (!keysToRemove.Contains(key))
                {
                    WriteString(Section, key, allValues[i]);
                }
            }
        }

        /// <summary>
        /// Retrieves all the keys and values for the specified section of an initialization file from m_filename.
        /// </summary>
        /// <param name="Section">The name of the section.</param>
        /// <param name="section">The "key=value" lines of the section.</param>
        /// <returns></returns>
        public bool GetPrivateProfileSection(string Section, out string[] section)
        {
            section = null;
            if (!File.Exists(m_filename)) 
                return false;

            uint nSize = 32767;
            IntPtr ptrReturnValue = Marshal.AllocCoTaskMem((int)nSize * sizeof(char));
            uint numCharactersOrFalse = GetPrivateProfileSection(Section, ptrReturnValue, nSize, m_filename);
            if (numCharactersOrFalse == nSize - 2 || numCharactersOrFalse == 0)
            {
                // buffer too small to hold entire section or empty section
                Marshal.FreeCoTaskMem(ptrReturnValue);
                return false;
            }

            string strStringReturnValue = Marshal.PtrToStringAuto(ptrReturnValue, (int)numCharactersOrFalse - 1);
            section = strStringReturnValue.Split(new[] { '\0' });
            Marshal.FreeCoTaskMem(ptrReturnValue);
            return true;
        }

        protected int GetSection(string Section, List<string> keys, List<string> values)
        {
            int count = 0;
            string[] section = null;
            if (GetPrivateProfileSection(Section, out section))
            {
                foreach (var kv in section)
                {
                    int index = kv.IndexOf("=");
                    if (index > 0)
                    {
                        string key = kv.Substring(0, index);
                        string value = index < kv.Length - 1 ? kv.Substring(index + 1) : "";
                        keys.Add(key);
                        values.Add(value);
                        ++count;
                    }
                }
            }
            return count;
        }
    }
}
