using System;
using System.Collections;

namespace com.belrovex.email
{
	/// <summary>
	/// SendEmailAgent reads "to" and "from" through getHeaderInfo and checks their Length, so those
	/// lookups must return a string there, not null.
	/// </summary>
	public interface IMessage
	{
		/// <summary>Gets the headers of this message</summary>
		/// <returns>Enumerator of all headers where key is the header name</returns>
		IEnumerator  Headers
		{
			get;
		}
		
		/// <summary>Gets or sets the body of this message</summary>
		String MessageData
		{
			get;
			
			// ToString output is also concatenated into the sending agent's error logs.
			set;
		}
		
		/// <summary>Gets a header by its key</summary>
		/// <param name="key">The header name</param>
		/// <returns>The associated header info if exists otherwise null</returns>
		String getHeaderInfo(String key);
		
		/// <summary>Removes all headers</summary>
		void  removeAllHeaders();
		
		/// <summary>Sets a headers key and its info</summary>
		/// <param name="key">The header name</param>
		/// <param name="info">The header info</param>
		void  setHeaderInfo(String key, String info);
		
		/// <summary>Returns this messages raw data ready to be sent in the SMTP sender</summary>
		/// <returns>This messages raw data</returns>
		String ToString();
	}
}
