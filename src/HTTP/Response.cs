using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web.Script.Serialization;

namespace ColossalFramework.HTTP
{
	/// <summary>
	/// An HTTP response: the status, the body, and the body read as JSON, with Hashtable for objects and
	/// ArrayList for arrays.
	/// </summary>
	public class Response
	{
		private readonly int m_Status;
		private readonly byte[] m_Bytes;

		public Response(int status, byte[] bytes)
		{
			m_Status = status;
			m_Bytes = bytes;
		}

		public int status
		{
			get { return m_Status; }
		}

		public string Text
		{
			get { return Encoding.UTF8.GetString(m_Bytes); }
		}

		/// <summary>
		/// The body's JSON object; null when the body is not a JSON object.
		/// </summary>
		public Hashtable Object
		{
			get
			{
				try
				{
					return Convert(new JavaScriptSerializer().DeserializeObject(Text)) as Hashtable;
				}
				catch (System.ArgumentException)
				{
					return null;
				}
			}
		}

		private static object Convert(object value)
		{
			IDictionary<string, object> dictionary = value as IDictionary<string, object>;
			if (dictionary != null)
			{
				Hashtable table = new Hashtable();
				foreach (KeyValuePair<string, object> pair in dictionary)
					table[pair.Key] = Convert(pair.Value);
				return table;
			}
			object[] array = value as object[];
			if (array != null)
			{
				ArrayList list = new ArrayList(array.Length);
				foreach (object item in array)
					list.Add(Convert(item));
				return list;
			}
			return value;
		}
	}
}
