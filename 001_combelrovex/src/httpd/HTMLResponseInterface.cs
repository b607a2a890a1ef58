/*
 * Declares building an HTML string from an integer code, a keep-alive field and extra headers.
 */
using System;

namespace com.belrovex.httpd
{
	public interface HTMLResponseInterface
	{
		String getHTMLByCode(int code, String keepAliveField,
		                     String extraHeaders);
	}
}
