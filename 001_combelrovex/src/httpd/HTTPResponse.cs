/*
 * Holds the parts of an HTTP response: a result code string, a redirect location, body text, and a
 * header table keyed by lowercased name. addHeader keeps a single value as a string and switches
 * to an ArrayList when a name repeats. getHeader returns either form as a string array, or null
 * when the name is absent.
 */
namespace com.belrovex.httpd
{
	using System;
	using Props = com.belrovex.props.Props;
	using SystemReporter = com.belrovex.util.SystemReporter;

	public class HTTPResponse
	{
		/// <summary>
		/// Status-line texts for resultCode, each a code followed by a reason phrase.
		/// </summary>
		public const string CODE_200 = "200 OK";
		public const string CODE_201 = "201 Created";
		public const string CODE_204 = "204 No Content";
		public const string CODE_301 = "301 Permanantly Moved";
		public const string CODE_302 = "302 Temporarily Moved";
		public const string CODE_400 = "400 Bad Request";
		public const string CODE_401 = "401 Unauthorized";
		public const string CODE_403 = "403 Forbidden";
		public const string CODE_404 = "404 URL not found";
		public const string CODE_500 = "500 Server Error";
		
		public System.Collections.Hashtable headers;
		public string resultCode;
		public string redirectLocation;
		public string data;
		
		public HTTPResponse()
		{
		}
		
		public virtual string[] getHeader(string headerName)
		{
			string[] retVal = null;
			try
			{
				// Names are lowercased on both add and lookup, so 'Set-Cookie' and 'set-cookie'
				// share one entry. Example: an ArrayList [a, b] stored under 'set-cookie' comes
				// back as {a, b}. A null name throws inside the try, and null is returned.
				headerName = headerName.ToLower();
				if (headers != null)
				{
					Object value_Renamed = headers[headerName];
					if (value_Renamed != null)
					{
						if (value_Renamed is string)
						{
							retVal = new string[1];
							retVal[0] = (string) value_Renamed;
						}
						else if (value_Renamed is System.Collections.ArrayList)
						{
							System.Collections.ArrayList vals = (System.Collections.ArrayList) value_Renamed;
							retVal = new string[vals.Count];
							for (int i = 0; i < retVal.Length; i++)
							{
								retVal[i] = (string) vals[i];
							}
						}
					}
				}
			}
			catch (System.NullReferenceException e)
			{
				SystemReporter.WriteStackTrace (e, Console.Error);
			}
			catch (System.ArgumentException e)
			{
				SystemReporter.WriteStackTrace(e, Console.Error);
			}
			return retVal;
		}

		public virtual void  addHeader(string headerName, string headerValue)
		{
			// The table is created on the first add, so headers stays null for a response with
			// none.
			if (headers == null)
			{
				headers = new System.Collections.Hashtable();
			}

			try
			{
				headerName = headerName.ToLower();
				if (headers.ContainsKey(headerName))
				{
					Object value_Renamed = headers[headerName];
					if (value_Renamed is string)
					{
                        System.Collections.ArrayList temp_List = new System.Collections.ArrayList();
						temp_List.Add(value_Renamed);
						temp_List.Add(headerValue);
                        Props.PutElement(headers, headerName, temp_List);
					}
					else if (value_Renamed is System.Collections.ArrayList)
					{
						// From the third value on, the existing list is extended in place.
						System.Collections.ArrayList vals = (System.Collections.ArrayList) value_Renamed;
						vals.Add(headerValue);
					}
				}
				else
				{
                    Props.PutElement(headers, headerName, headerValue);
				}
			}
			catch (System.ArgumentException e)
			{
				SystemReporter.WriteStackTrace(e, Console.Error);
			}
			catch (System.NullReferenceException e)
			{
				SystemReporter.WriteStackTrace(e, Console.Error);
			}
		}
	}
}
