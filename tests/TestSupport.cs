using System;
using System.Collections;
using System.IO;
using com.belrovex.nk;
using com.belrovex.util;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Belrovex.Tests
{
	/// <summary>Collects every report as one line of text.</summary>
	public class RecordingReporter : IReporterInterface
	{
		public ArrayList lines = ArrayList.Synchronized(new ArrayList());

		public void debug(object o, string m) { lines.Add("debug " + o + ": " + m); }
		public void error(object o, string m) { lines.Add("error " + o + ": " + m); }
		public void error(object o, string m, Exception e) { lines.Add("error " + o + ": " + m + " " + e.Message); }
		public void println(object o, string m) { lines.Add("println " + o + ": " + m); }
		public void warning(object o, string m) { lines.Add("warning " + o + ": " + m); }
		public void warning(object o, string m, Exception e) { lines.Add("warning " + o + ": " + m + " " + e.Message); }

		public string Text
		{
			get { return string.Join("\n", (string[]) lines.ToArray(typeof(string))); }
		}
	}

	/// <summary>
	/// Starts agents through NK from a configuration written for the test, with reports recorded,
	/// and stops them again on Dispose so the global registry is left empty.
	/// </summary>
	public class Kernel : IDisposable
	{
		public RecordingReporter reporter = new RecordingReporter();
		public ArrayList controllers;
		private IReporterInterface previous;

		public Kernel(string agents)
		{
			previous = NK.DefaultReporter;
			NK.DefaultReporter = reporter;
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "<belrovex>" + agents + "</belrovex>");
			controllers = new NK().startAgents(file);
			File.Delete(file);
		}

		public void Dispose()
		{
			for (int i = controllers.Count - 1; i >= 0; i--)
				((AgentControllerInterface) controllers[i]).stop();
			NK.DefaultReporter = previous;
		}
	}
}
