using System;
using System.IO;

namespace com.belrovex.util
{
	/// <summary>
	/// Console reporter: println and debug lines go to standard output, warnings and errors to
	/// standard error. Each line starts with the calling object's name.
	/// </summary>
	public class SystemReporter : IReporterInterface
	{
		public virtual void debug(Object objectRef, String message)
		{
			write(Console.Out, objectRef, "DEBUG ", message, null);
		}

		public virtual void error(Object objectRef, String message)
		{
			write(Console.Error, objectRef, "ERROR ", message, null);
		}

		public virtual void error(Object objectRef, String message, Exception e)
		{
			write(Console.Error, objectRef, "ERROR ", message, e);
		}

		public virtual void println(Object objectRef, String message)
		{
			write(Console.Out, objectRef, "", message, null);
		}

		public virtual void warning(Object objectRef, String message)
		{
			write(Console.Error, objectRef, "WARNING ", message, null);
		}

		public virtual void warning(Object objectRef, String message, Exception e)
		{
			write(Console.Error, objectRef, "WARNING ", message, e);
		}

		private static void write(TextWriter w, Object objectRef, String level, String message, Exception e)
		{
			lock (w)
			{
				w.WriteLine(level + "[" + objectRef + "] " + message);
				if (e != null)
					WriteStackTrace(e, w);
				w.Flush();
			}
		}

		/// <summary>
		/// Writes the exception with its stack trace.
		/// </summary>
		public static void WriteStackTrace(Exception e, TextWriter w)
		{
			w.WriteLine(e.ToString());
			w.Flush();
		}
	}
}
