/*
 * Describes an outgoing HTTP/1.0 request and turns it into text. ToString renders the request
 * line, a Connection header, the optional headers that are set, and the body or its length, and
 * writeRequest sends that text to a StreamWriter. A body comes either from requestData, embedded
 * in the text, or from dataSource, whose requestDataLength bytes writeRequest copies after the
 * text. useCarraigeReturns chooses CRLF or bare LF line ends throughout.
 */
namespace com.belrovex.httpd
{
	using System;
	
	using SystemReporter = com.belrovex.util.SystemReporter;
	using StringBuilder = System.Text.StringBuilder;
	public class HTTPRequest
	{
		public const int GET_REQUEST_TYPE = 0;
		public const int POST_REQUEST_TYPE = 1;
		/// <summary>
		/// SHORT_GET, the constructor default, renders only 'GET path' and a blank line, with no
		/// version or headers.
		/// </summary>
		public const int SHORT_GET_REQUEST_TYPE = 2;
		public const int HEAD_REQUEST_TYPE = 3;
		public const int PUT_REQUEST_TYPE = 4;
		
		public const int CLOSE_CONNECTION = 0;
		public const int KEEP_ALIVE_CONNECTION = 1;
		
		public int requestType;
		public System.String requestString;
		public System.String requestData;
		public System.IO.Stream dataSource;
		/// <summary>
		/// The number of bytes copied from dataSource, also sent as Content-length in that case.
		/// </summary>
		public long requestDataLength;
		/// <summary>
		/// Starts at 0, which is CLOSE_CONNECTION, so 'Connection: close' is sent unless this is
		/// changed. Any other value gives Keep-Alive.
		/// </summary>
		public int connection;
		public System.String referer;
		public System.String userAgent;
		public System.String host;
		public System.String acceptString;
		public System.String contentType;
		public System.String contentEncoding;
		
		public System.Collections.ArrayList otherHeaders;
		public bool useCarraigeReturns = true;
		
		public HTTPRequest(System.String request)
		{
			requestString = request;
			requestType = SHORT_GET_REQUEST_TYPE;
		}
		
		public virtual void  addHeader(System.String name, System.String val)
		{
			if (otherHeaders == null)
			{
				otherHeaders = new System.Collections.ArrayList();
			}
			// Name and value are trimmed and joined as 'name: value'. The other overload stores
			// the line as given, and ToString trims it when rendering.
			otherHeaders.Add((System.Object) (name.Trim() + ": " + val.Trim()));
		}
		
		public virtual void  addHeader(System.String header)
		{
			if (otherHeaders == null)
			{
				otherHeaders = new System.Collections.ArrayList();
			}
			otherHeaders.Add((System.Object) (header));
		}
		
		public override bool Equals(System.Object o)
		{
			// Requests compare by their rendered text, so what dataSource holds does not count.
			if ((o is HTTPRequest) && o.ToString().Equals(this.ToString()))
				return true;
			
			return false;
		}
		
		public virtual bool writeRequest(System.IO.StreamWriter out_stream)
		{
			// True only when every write finished. ObjectDisposed and IO exceptions are printed to
			// standard error and give false.
			bool retVal = false;
			
			if (dataSource == null)
			{
				try
				{
					System.String buff = this.ToString();
					// The text goes out in 512-character pieces, each flushed: 1300 characters are
					// sent as 512, 512 and 276.
					while (buff.Length > 512)
					{
						out_stream.Write(buff.Substring(0, (512) - (0)));
						out_stream.Flush();
						buff = buff.Substring(512);
						
					}
					if (buff.Length > 0)
					{
						out_stream.Write(buff);
						out_stream.Flush();
					}
					retVal = true;
				}
				catch (System.ObjectDisposedException e)
				{
					SystemReporter.WriteStackTrace(e, Console.Error);
				}
				catch (System.IO.IOException e)
				{
					SystemReporter.WriteStackTrace(e, Console.Error);
				}
			}
			else
			{
				try
				{
					out_stream.Write(this.ToString());
					// The body bytes go to the underlying stream as they are, after the text.
					out_stream.Flush();
					int count = 0;
					// The flush above places the header text on BaseStream before these raw bytes,
					// which bypass the writer's encoding.
					while (count < requestDataLength)
					{
						int readByte = dataSource.ReadByte();
						count++;
						out_stream.BaseStream.WriteByte((byte) readByte);
					}
					out_stream.Flush();
					retVal = true;
				}
				catch (System.ObjectDisposedException e)
				{
					SystemReporter.WriteStackTrace(e, Console.Error);
				}
				catch (System.IO.IOException e)
				{
					SystemReporter.WriteStackTrace(e, Console.Error);
				}
			}
			return retVal;
		}
		
		
		public override System.String ToString()
		{
			System.Text.StringBuilder bf = new StringBuilder();
			if (requestType == GET_REQUEST_TYPE)
			{
				bf.Append("GET ");
			}
			else if (requestType == POST_REQUEST_TYPE)
			{
				bf.Append("POST ");
			}
			else if (requestType == SHORT_GET_REQUEST_TYPE)
			{
				bf.Append("GET ");
				// A null requestString becomes '/', giving 'GET /' and a blank line.
				if (requestString == null)
				{
					if (useCarraigeReturns)
					{
						bf.Append("/\r\n\r\n");
					}
					else
					{
						bf.Append("/\n\n");
					}
				}
				else
				{
					bf.Append(requestString.Trim());
					if (useCarraigeReturns)
					{
						bf.Append("\r\n\r\n");
					}
					else
					{
						bf.Append("\n\n");
					}
				}
				return bf.ToString();
			}
			else if (requestType == HEAD_REQUEST_TYPE)
			{
				bf.Append("HEAD ");
			}
			else if (requestType == PUT_REQUEST_TYPE)
			{
				bf.Append("PUT ");
			}
			
			
			// An unrecognised requestType appends no method word and continues with the path.
			if (requestString == null)
			{
				bf.Append("/");
			}
			else
			{
				bf.Append(requestString.Trim());
			}
			
			if (useCarraigeReturns)
			{
				// Example with CRLF: GET with requestString '/index.html' and host 'a.com' renders
				// as 'GET /index.html HTTP/1.0\r\nConnection: close\r\nHost: a.com\r\n\r\n'.
				bf.Append(" HTTP/1.0\r\n");
			}
			else
			{
				bf.Append(" HTTP/1.0\n");
			}
			
			if (connection == CLOSE_CONNECTION)
			{
				if (useCarraigeReturns)
				{
					bf.Append("Connection: close\r\n");
				}
				else
				{
					bf.Append("Connection: close\n");
				}
			}
			else
			{
				if (useCarraigeReturns)
				{
					bf.Append("Connection: Keep-Alive\r\n");
				}
				else
				{
					bf.Append("Connection: Keep-Alive\n");
				}
			}
			
			// Optional headers appear in a fixed order, only when non-null, each value trimmed.
			if (referer != null)
			{
				bf.Append("Referer: ");
				bf.Append(referer.Trim());
				if (useCarraigeReturns)
				{
					bf.Append("\r");
				}
				bf.Append("\n");
			}
			if (userAgent != null)
			{
				bf.Append("User-Agent: ");
				bf.Append(userAgent.Trim());
				if (useCarraigeReturns)
				{
					bf.Append("\r");
				}
				bf.Append("\n");
			}
			if (host != null)
			{
				bf.Append("Host: ");
				bf.Append(host.Trim());
				if (useCarraigeReturns)
				{
					bf.Append("\r");
				}
				bf.Append("\n");
			}
			
			if (acceptString != null)
			{
				bf.Append("Accept: ");
				bf.Append(acceptString.Trim());
				if (useCarraigeReturns)
				{
					bf.Append("\r");
				}
				bf.Append("\n");
			}
			if (contentType != null)
			{
				bf.Append("Content-type: ");
				bf.Append(contentType.Trim());
				if (useCarraigeReturns)
				{
					bf.Append("\r");
				}
				bf.Append("\n");
			}
			if (contentEncoding != null)
			{
				bf.Append("Content-encoding: ");
				bf.Append(contentEncoding.Trim());
				if (useCarraigeReturns)
				{
					bf.Append("\r");
				}
				bf.Append("\n");
			}
			if (otherHeaders != null)
			{
				for (int i = 0; i < otherHeaders.Count; i++)
				{
					bf.Append(((System.String) otherHeaders[i]).Trim());
					if (useCarraigeReturns)
					{
						bf.Append("\r");
					}
					bf.Append("\n");
				}
			}
			
			// With dataSource, only Content-length and the blank line are written here, and
			// writeRequest sends the bytes. requestData counts only when dataSource is null. Its
			// Length is a character count, and the body is followed by one more line end.
			if (dataSource != null)
			{
				bf.Append("Content-length: " + requestDataLength);
				if (useCarraigeReturns)
				{
					bf.Append("\r\n\r\n");
				}
				else
				{
					bf.Append("\n\n");
				}
			}
			else if (requestData != null)
			{
				bf.Append("Content-length: ");
				bf.Append(requestData.Length);
				if (useCarraigeReturns)
				{
					bf.Append("\r\n\r\n");
				}
				else
				{
					bf.Append("\n\n");
				}
				bf.Append(requestData);
				if (useCarraigeReturns)
				{
					bf.Append("\r");
				}
				bf.Append("\n");
			}
			else
			{
				if (useCarraigeReturns)
				{
					bf.Append("\r");
				}
				bf.Append("\n");
			}
			
			return bf.ToString();
		}
	}
}
