/*
 * Data record for one parameter entry read from the settings: its name, type, label and value, all
 * settable.
 */
namespace SyveVex
{
	internal class ParameterSettings
	{
		/// <summary>
		/// Internal entries are routed by Name to built-in parameters; the others become shared
		/// parameters named by Label.
		/// </summary>
		public enum Type
		{
			Internal = 0,
			Text,
			Integer,
			Number,
		};

		private string	m_name;
		private Type	m_type;
		private string	m_label;
		private string	m_value;

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}
		public Type ParameterType
		{
			get { return m_type; }
			set { m_type = value; }
		}
		public string Label
		{
			get { return m_label; }
			set { m_label = value; }
		}
		public string Value
		{
			get { return m_value; }
			set { m_value = value; }
		}

		public ParameterSettings(string name, Type type, string label, string value)
		{
			m_name = name;
			m_type = type;
			m_label = label;
			m_value = value;
		}
	}
}
