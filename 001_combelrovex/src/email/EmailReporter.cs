/*
 * Installs itself as the process-wide default reporter and forwards every println, debug, warning
 * and error call to the reporter it replaced. Where the matching send_ flag is on, it also appends
 * a timestamped line to a shared text buffer. On each scheduled wakeup the buffer is taken and
 * cleared under synchObject and mailed as one report to each recipient via the send-email service
 * named in the properties. log creates the buffer lazily, so history is null when nothing was
 * logged since the last wakeup, and wakeup then sends nothing.
 */
namespace com.belrovex.email
{
	using com.belrovex.io;
	using NK = com.belrovex.nk.NK;
	using ScheduledAgent = com.belrovex.nk.ScheduledAgent;
	using IReporterInterface = com.belrovex.util.IReporterInterface;
	using Tokenizer = com.belrovex.util.StringTools.Tokenizer;

	public class EmailReporter:ScheduledAgent, IReporterInterface
	{
		public override void  initProps()
		{
			this.setDefault("schedule", "between 0:0:0-23:59:59 every 6h");
			this.setDefault("send_email_service_name", "send_email");
			this.setDefault("report_title", "Agent Report");
			
			// Each flag is read once in start. When a flag is false, the line still goes to the
			// previous reporter; only the mailed copy is skipped.
			this.setDefault("send_println", "true");
			this.setDefault("send_debug", "true");
			this.setDefault("send_warning", "true");
			this.setDefault("send_error", "true");
			
			this.setDefault("reply_to", "replyto@hostname");
			this.setDefault("recipients", "recipients@hostname");
		}
		
		public override void  start()
		{
			Tokenizer t = new Tokenizer(this.getString("recipients"), ", \n");
			recipients = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList(10));
			while (t.HasMoreTokens())
			{
				recipients.Add(t.NextToken());
			}
			this.debug("reply_to: "+this.getString("reply_to"));
			string rs = "";
			System.Collections.IEnumerator e = recipients.GetEnumerator();
			while (e.MoveNext())
			{
				// Each recipient is put in front of the string, so recipients a, b, c are shown as
				// "c b a" in the debug line.
				rs = e.Current+" "+rs;
			}
			this.debug("recipients: "+rs.Trim());
			
			// set various reporter functions
			
			defaultReporter = NK.DefaultReporter;
			// The previous default is saved first because every reporter method forwards to
			// defaultReporter. Reversing the two lines would make this object forward to itself.
			NK.DefaultReporter = this;
			printlnReporter = this;
			debugReporter = this;
			warningReporter = this;
			errorReporter = this;
			
			send_println = getBoolean("send_println");
			send_debug = getBoolean("send_debug");
			send_warning = getBoolean("send_warning");
			send_error = getBoolean("send_error");
			
			this.scheduleTheAgent();
			
			this.debug("File Reporter started at "+System.DateTime.Now.ToString(SDF));
		}

		public override void  wakeup()
		{
			System.DateTime now = System.DateTime.Now;
			// No buffer means nothing was logged since the last wakeup, so no empty report is
			// mailed.
			if (history != null)
			{
				string report_title = this.getString("report_title");
				string reply_to = this.getString("reply_to");
				string title = report_title+" - "+System.DateTime.Now.ToString(SDF);
				System.Text.StringBuilder b = new System.Text.StringBuilder();
				b.Append(title);
				b.Append("\n\n");
				
				lock (synchObject)
				{
					b.Append(history.ToString());
					// Taken and cleared together, so what is logged from here on goes into a
					// fresh buffer for the next wakeup.
					history = null;
				}
				
				System.Collections.IEnumerator rit = recipients.GetEnumerator();
				while (rit.MoveNext())
				{
					string recipient = rit.Current.ToString();
					this.println("Sending bug report to "+recipient);
					Message m = new Message();
					m.setHeaderInfo("from", reply_to);
					m.setHeaderInfo("date", now.ToUniversalTime().ToString("r"));
					m.setHeaderInfo("subject", title);
					m.setMessage(b.ToString());
					m.setHeaderInfo("to", recipient);
					
					// The service is looked up for each message by its configured name, and the
					// cast requires that service to implement SendEmailInterface.
					SendEmailInterface ess = (SendEmailInterface) this.getServiceImpl(this.getString("send_email_service_name"));
					ess.sendEmailMessage(m);
				}
			}
		}
		/// <summary>
		/// Callers hold synchObject. The buffer is created on first use after each wakeup clears
		/// it, and every appended message ends with a newline.
		/// </summary>
		private void  log(string message)
		{
			if (history == null)
				history = new System.Text.StringBuilder();
			
			history.Append(message);
			history.Append('\n');
		}
		
		// File Reporter Functions
		
		protected internal const string DEBUG_BEFORE = "(";
		/// <summary>
		/// Marker pairs show a line's level: debug "(...) ", warning "?...? ", error "!...! ",
		/// println "[...] ".
		/// </summary>
		protected internal const string DEBUG_AFTER = ") ";
		protected internal const string WARNING_BEFORE = "?";
		protected internal const string WARNING_AFTER = "? ";
		protected internal const string ERROR_BEFORE = "!";
		protected internal const string ERROR_AFTER = "! ";
		protected internal const string PRINTLN_BEFORE = "[";
		protected internal const string PRINTLN_AFTER = "] ";
		
		/// <summary>
		/// Two-digit year, month and day, a dash, then 24-hour time: 13 characters in all.
		/// </summary>
		protected internal static readonly string SDF = "yyMMdd-HHmmss";
		
		public virtual void  debug(object objectRef, string message)
		{
			defaultReporter.debug(objectRef,message);
			if (send_debug)
			{
				lock (synchObject)
				{
					// The timestamp runs straight into the source text with no space, unlike the
					// overloads that take an exception.
					log(DEBUG_BEFORE+System.DateTime.Now.ToString(SDF)+objectRef.ToString()+DEBUG_AFTER+message);
				}
			}
		}

		public virtual void  warning(object objectRef, string message)
		{
			defaultReporter.warning(objectRef,message);
			if (send_warning)
			{
				lock (synchObject)
				{
					log(WARNING_BEFORE+System.DateTime.Now.ToString(SDF)+objectRef.ToString()+WARNING_AFTER+message);
				}
			}
		}

		public virtual void  warning(object objectRef, string message, System.Exception e)
		{
			defaultReporter.warning(objectRef,message,e);
			if (send_warning)
			{
				lock (synchObject)
				{
					System.Text.StringBuilder b = new System.Text.StringBuilder();
					// The writer wraps a stream over b, so Flush must come before b is read. The
					// Close afterwards ignores any exception it throws.
					StringBufferOutputStream out_Renamed = new StringBufferOutputStream(b);
					System.IO.StreamWriter pw = new System.IO.StreamWriter(out_Renamed);
					pw.Write(WARNING_BEFORE);
					pw.Write(System.DateTime.Now.ToString(SDF));
					pw.Write(' ');
					pw.Write(objectRef.ToString());
					pw.Write(WARNING_AFTER);
					pw.WriteLine(message);
					pw.Flush();
					log(b.ToString());
					try
					{
						pw.Close();
					}
					catch (System.Exception)
					{
					}
				}
			}
		}

		public virtual void  error(object objectRef, string message)
		{
			defaultReporter.error(objectRef,message);
			if (send_error)
			{
				lock (synchObject)
				{
					log(ERROR_BEFORE+System.DateTime.Now.ToString(SDF)+objectRef.ToString()+ERROR_AFTER+message);
				}
			}
		}

		public virtual void  error(object objectRef, string message, System.Exception e)
		{
			defaultReporter.error(objectRef,message,e);
			if (send_error)
			{
				lock (synchObject)
				{
					System.Text.StringBuilder b = new System.Text.StringBuilder();
					StringBufferOutputStream out_Renamed = new StringBufferOutputStream(b);
					System.IO.StreamWriter pw = new System.IO.StreamWriter(out_Renamed);
					// Here the timestamp comes before ERROR_BEFORE, so these lines start with the
					// time rather than the marker.
					pw.Write(System.DateTime.Now.ToString(SDF));
					pw.Write(' ');
					pw.Write(ERROR_BEFORE);
					pw.Write(objectRef.ToString());
					pw.Write(ERROR_AFTER);
					pw.WriteLine(message);
					// Only this overload records the stack trace; the warning overload with an
					// exception records just the message.
					pw.WriteLine(e.StackTrace);
					pw.Flush();
					log(b.ToString());
					try
					{
						pw.Close();
					}
					catch (System.Exception)
					{
					}
				}
			}
		}

		public virtual void  println(object objectRef, string message)
		{
			defaultReporter.println(objectRef, message);
			if (send_println)
			{
				lock (synchObject)
				{
					log(PRINTLN_BEFORE+System.DateTime.Now.ToString(SDF)+objectRef.ToString()+PRINTLN_AFTER+message);
				}
			}
		}
		/// <summary>
		/// An empty array used only as the lock for history appends and for taking the history.
		/// </summary>
		protected internal object synchObject = new sbyte[0];
		
		protected internal System.Collections.ArrayList recipients;

		protected internal string reply_to;

		protected internal System.Text.StringBuilder history;
		protected internal bool send_println;
		protected internal bool send_debug;
		protected internal bool send_warning;
		protected internal bool send_error;
		
		protected internal com.belrovex.util.IReporterInterface defaultReporter;

	}
}
