using System;

namespace com.belrovex.util
{
	/// <summary>
	/// The same logging calls as AgentInterface, except each takes the calling object first as
	/// objectRef, so one reporter can serve many callers. Each error and warning has an overload
	/// that also takes the exception whose trace is logged.
	/// </summary>
	public interface IReporterInterface
	{
		/// <summary>Like System.Console.println, but for debug messages</summary>
		/// <param name="objectRef">The object calling this method</param>
		/// <param name="message">The message to print</param>
		void debug(Object objectRef, String message);
		
		/// <summary>Like System.Console.println, but for error messages</summary>
		/// <param name="objectRef">The object calling this method</param>
		/// <param name="message">The message to print</param>
		void error(Object objectRef, String message);
		
		/// <summary>Like System.Console.println, but for error messages</summary>
		/// <param name="objectRef">The object calling this method</param>
		/// <param name="message">The message to print</param>
		/// <param name="e">A trace of the exception.</param>
		void error(Object objectRef, String message, System.Exception e);
		
		/// <summary>Like System.Console.println, but it uses an agent's log</summary>
		/// <param name="objectRef">The object calling this method </param>
		/// <param name="message">The message to print</param>
		void println(Object objectRef, String message);
		
		/// <summary>Like System.Console.println, but for warning messages</summary>
		/// <param name="objectRef">The object calling this method</param>
		/// <param name="message">The message to print </param>
		void warning(Object objectRef, String message);
		
		/// <summary>Like System.Console.println, but for warning messages</summary>
		/// <param name="objectRef">The object calling this method</param>
		/// <param name="message">The message to print</param>
		/// <param name="e">A trace of the exception.</param>
		void warning(Object objectRef, String message, System.Exception e);
	} //end interface
} //end package
