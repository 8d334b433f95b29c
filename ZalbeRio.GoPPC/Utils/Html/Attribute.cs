/*
 * Holds one name and value pair along with its delimiter character, and can copy itself. The
 * shorter constructors chain to the three-argument one, filling in empty strings and '\0'. Clone
 * passes the current name, value and delimiter to that constructor and returns the new Attribute.
 */
using System;

namespace ZalbeRio.GoPPC.Utils.Html
{
	public class Attribute : ICloneable {
		#region Constructors

		public Attribute(string name, string value, Char delim) {
			m_name = name;
			m_value = value;
			m_delim = delim;
		}
		public Attribute() : this("", "", '\0') {}
		public Attribute(string name, string value) : this(name, value, '\0') {}

		#endregion

		#region Public properties

		public char Delim {
			get {
				return m_delim;
			}
			set {
				m_delim = value;
			}
		}
		public string Name {
			get {
				return m_name;
			}
			set {
				m_name = value;
			}
		}
		public string Value {
			get {
				return m_value;
			}
			set {
				m_value = value;
			}
		}

		#endregion

		#region ICloneable Members

		public virtual object Clone() {
			return new Attribute(m_name, m_value, m_delim);
		}
		#endregion

		#region Member variables

		private string m_name;
		private string m_value;
		private char m_delim;
		#endregion
	}
}
