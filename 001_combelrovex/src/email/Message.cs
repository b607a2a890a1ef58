using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;

namespace com.belrovex.email
{
	/// <summary>
	/// A mail message: headers, kept in the order first set, whose names ignore case, and a body.
	/// A header never set reads as "".
	/// </summary>
	public class Message : IMessage
	{
		private OrderedDictionary headers = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);
		private String messageData = "";

		public IEnumerator Headers
		{
			get
			{
				return headers.GetEnumerator();
			}
		}

		public String MessageData
		{
			get
			{
				return messageData;
			}

			set
			{
				messageData = value;
			}
		}

		public void setMessage(String message)
		{
			messageData = message;
		}

		public String getHeaderInfo(String key)
		{
			String info = (String) headers[key];
			return info == null ? "" : info;
		}

		public void removeAllHeaders()
		{
			headers.Clear();
		}

		public void setHeaderInfo(String key, String info)
		{
			headers[key] = info;
		}

		/// <summary>
		/// "name: info" lines, a blank line, then the body.
		/// </summary>
		public override String ToString()
		{
			StringBuilder b = new StringBuilder();
			foreach (DictionaryEntry e in headers)
				b.Append(e.Key).Append(": ").Append(e.Value).Append("\r\n");
			b.Append("\r\n");
			b.Append(messageData);
			return b.ToString();
		}
	}
}
