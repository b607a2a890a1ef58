/*
 * Declares handling an exception together with an object and a message, with a bool returned.
 */
using System;

namespace com.belrovex.util
{
	public interface IExceptionHandler
	{
		bool handleException(Exception e, object o, string message);
	}
}
