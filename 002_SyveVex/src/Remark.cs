/*
 * Collects diagnostic remarks in a single static list shared by the whole process. Code such as
 * the settings import adds errors and warnings, and callers read or empty the list. Entries build
 * up until clearRemarks is called.
 */
using System.Collections.Generic;

namespace SyveVex
{
    class Remark
    {
        public RemarkLevel Level
        {
            get { return m_level; }
        }

        public string Id
        {
            get { return m_id; }
        }

        public string Message
        {
            get { return m_message; }
        }

        private Remark(RemarkLevel level, string id, string message)
        {
            m_level = level;
            m_id = id;
            m_message = message;
        }

        public static void clearRemarks()
        {
            m_remarks.Clear();
        }

        public static void addRemark(RemarkLevel level, string id, string message)
        {
            m_remarks.Add(new Remark(level, id, message));
        }

        public static List<Remark> remarks()
        {
            // Returns the live list rather than a copy, so changes a caller makes are seen by
            // every later reader.
            return m_remarks;
        }

        public override string ToString()
        {
            return $"{m_level.ToString()}: {m_id} / {m_message}";
        }

        private RemarkLevel m_level;
        private string m_id;
        private string m_message;

        private static List<Remark> m_remarks = new List<Remark>();
    }
}
