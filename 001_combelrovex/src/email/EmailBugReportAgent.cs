/*
 * Collects bug reports submitted through BugReportInterface into an in-memory list. Each time the
 * scheduler wakes the agent, it mails them as one digest to every configured recipient through a
 * send-email service looked up by name. start must run before reports arrive, since it builds the
 * history and recipient lists and schedules the agent; stop unschedules and unregisters.
 * submitBugReport and resetHistory are both synchronized on the instance, so appending and sending
 * never interleave.
 */
namespace com.belrovex.email
{
	using com.belrovex.nk;
	using Scheduler = com.belrovex.nk.Scheduler;
	using ISchedule = com.belrovex.util.ISchedule;
	using IScheduleChangeListener = com.belrovex.util.IScheduleChangeListener;
	using ISchedulable = com.belrovex.util.ISchedulable;
	using Schedule = com.belrovex.util.Schedule;
	using Tokenizer = com.belrovex.util.StringTools.Tokenizer;

	public class EmailBugReportAgent:com.belrovex.nk.ServiceAgent, ISchedulable, BugReportInterface
	{
		public override void  initProps()
		{
			this.setDefault("service_name", "bug_report");
			this.setDefault("schedule", "between 0:0:0-23:59:59 every 6h");
			this.setDefault("send_email_service_name", "send_email");
			this.setDefault("report_title", "Bug Report");
			
			this.setDefault("reply_to", "user@host");
			this.setDefault("recipients", "user@host");
		}
		
		public override void  start()
		{
			this.register();
			
			// Recipients are split on commas, spaces and newlines, so "a@x, b@y" gives two
			// entries. The list stays fixed until the next start.
			Tokenizer t = new Tokenizer(this.getString("recipients"),", \n");
			this.recipients = new System.Collections.ArrayList();
			while (t.HasMoreTokens())
			{
				recipients.Add(t.NextToken());
			}
			
			schedule = new Schedule(this.getString("schedule"));
			// Schedule is built first, so the Schedule property is non-null once the scheduler
			// holds the agent.
			Scheduler.SchedulerService.schedule(this);
			
			history = new System.Collections.ArrayList();
			
			println("reply_to: "+this.getString("reply_to"));
			println("recipients: "+string.Join(", ", recipients.ToArray()));
		}
		
		public override void  stop()
		{
			Scheduler.SchedulerService.unschedule(this);
			
			schedule = null;
			this.unregister();
		}
		
		public virtual ISchedule Schedule
		{
			get
			{
				return schedule;
			}
			
		}
		
		internal Schedule schedule;
		internal System.Collections.ArrayList history;
		
		internal System.Collections.ArrayList recipients;
		
		internal string reply_to;
		
		/// <summary>
		/// Listener registration is not supported: both methods store nothing and return false.
		/// </summary>
		public virtual bool addScheduleChangeListener(IScheduleChangeListener l)
		{
			return false;
		}
		
		public virtual bool removeScheduleChangeListener(IScheduleChangeListener l)
		{
			return false;
		}
		
		/// <summary>
		/// Each scheduled wakeup tries to flush the digest, and does nothing when no reports are
		/// waiting.
		/// </summary>
		public virtual void  wakeup()
		{
			this.resetHistory();
		}
		
		// BugReportInterface Implementation /////////////////////////////////////////////////////////
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public virtual void  submitBugReport(string author,string description)
		{
			// Each entry is the author, " - ", the timestamp, a newline, then the description.
			// resetHistory joins the entries with blank lines under a title line.
			string now = DateTimeStr;
			this.println("Bug report submitted at "+now+" by "+author);
			System.Text.StringBuilder b = new System.Text.StringBuilder(author);
			b.Append(" - ");
			b.Append(now);
			b.Append('\n');
			
			b.Append(description);
			history.Add(b.ToString());
		}
		
		/// <summary>
		/// Synchronized with submitBugReport, so a report that arrives while the digest is built
		/// and handed on waits, and is kept for the next one.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public virtual void  resetHistory()
		{
			System.DateTime now = System.DateTime.Now;
			if (history.Count > 0)
			{
				string report_title = this.getString("report_title");
				string reply_to = this.getString("reply_to");
				string title = report_title+" - "+DateTimeStr;
				System.Text.StringBuilder b = new System.Text.StringBuilder();
				b.Append(title);
				b.Append("\n\n");
				
				System.Collections.IEnumerator e = history.GetEnumerator();
				while (e.MoveNext())
				{
					b.Append(e.Current);
					b.Append("\n\n");
				}
				
				// One message goes to each recipient, all sharing the subject, date and body built
				// above. The send service is looked up again for every message.
				System.Collections.IEnumerator rit = recipients.GetEnumerator();
				while (rit.MoveNext())
				{
					string recipient = rit.Current.ToString();
					this.println("Sending bug report to "+recipient);
					Message m = new Message();
					m.setHeaderInfo("from",reply_to);
					m.setHeaderInfo("date",now.ToUniversalTime().ToString("r"));
					m.setHeaderInfo("subject",title);
					m.MessageData = b.ToString();
					m.setHeaderInfo("to",recipient);
					
					SendEmailInterface ess = (SendEmailInterface) this.getServiceImpl(this.getString("send_email_service_name"));
					ess.sendEmailMessage(m);
				}
				
				// The history is replaced only after every recipient has been handed a message. If
				// a send throws, the reports stay in history for the next call.
				history = new System.Collections.ArrayList();
				
				schedule.getNextDate(now);
			}
		}
	}
}
