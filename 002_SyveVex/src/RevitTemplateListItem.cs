namespace SyveVex {
    public class RevitTemplateListItem {
        private string m_categoryName;
        private string m_filename;

        public string CategoryName {
            get {
                return m_categoryName;
            }
        }

        public string Filename {
            get {
                return m_filename;
            }
        }

        public RevitTemplateListItem(string filename, string categoryName) {
            m_filename = filename;
            m_categoryName = categoryName;
        }

        //we've overriden ToString to change the behaviour of 
        //databinding in the dropdown list so it only shows the 
        //category name and not namespace (as is default)
        public override string ToString() {
            return m_categoryName;
        }

    }
}
