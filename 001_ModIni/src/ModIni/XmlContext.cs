/*
 * Carries the file name of the XML being read; Product.xmlReadAttributes receives it and hands it
 * on to its base.
 */
namespace ModIni
{
    public class XmlContext
    {
        private string m_filename;

        public string Filename
        {
            get { return m_filename; }
        }

        public XmlContext(string filename)
        {
            m_filename = filename;
        }
    }
}
