/*
 * Tests the email package over real loopback sockets. MailServer accepts connections on a
 * background thread and hands each socket to a LoggingReceiver, and deliveries and parser calls
 * all land in one synchronized log. Tests either drive a receiver by hand through Session, which
 * writes raw SMTP lines and reads replies of several lines, or start SendEmailAgent,
 * EmailBugReportAgent and EmailReporter in a Kernel aimed at the server's port and then poll
 * MailServer.mail until the expected deliveries appear. The last tests call the EmailHeader and
 * EmailTools text helpers and ESMTPException.ToString directly.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using com.belrovex.email;
using com.belrovex.nk;
using com.belrovex.text;
using com.belrovex.util;
using Xunit;

namespace Belrovex.Tests
{
	/// <summary>Answers its command with a fixed reply and logs the line it got.</summary>
	class Answer : ICommandParser
	{
		string reply;
		ArrayList log;
		public Answer(string reply, ArrayList log) { this.reply = reply; this.log = log; }
		/// <summary>
		/// Nested parsers are ignored, so this parser only answers the one command it was added
		/// for.
		/// </summary>
		public void addCommandParser(string command, ICommandParser parser) { }
		/// <summary>
		/// The whole command line is logged before the reply, so tests can see exactly what a
		/// sender transmitted.
		/// </summary>
		public string parseCommand(string command) { log.Add(command); return reply; }
	}

	/// <summary>Ends the session from inside a command.</summary>
	class Hangup : ICommandParser
	{
		ESMTPReceiver receiver;
		public Hangup(ESMTPReceiver receiver) { this.receiver = receiver; }
		public void addCommandParser(string command, ICommandParser parser) { }
		/// <summary>
		/// The client then sees a 221 reply, not this 250 text, after disconnect.
		/// </summary>
		public string parseCommand(string command) { receiver.disconnect(); return "250 Bye"; }
	}

	/// <summary>Logs each delivered message as "reverse-path forward-paths", a newline, and its data.</summary>
	class LoggingReceiver : ESMTPReceiver
	{
		ArrayList log;
		public LoggingReceiver(ArrayList log) { this.log = log; }
		public override void deliverMessage()
		{
			// MailServer.mail keeps only log entries starting with "<@". These entries start that
			// way through their reverse path, while the raw command lines that Answer logs don't.
			log.Add(reversePath + " " + string.Join(",", (string[]) forwardPaths.ToArray(typeof(string))) + "\n" + data);
		}
	}

	/// <summary>
	/// Serves each accepted connection with a LoggingReceiver that also takes AUTH LOGIN for
	/// mailer/secret through added parsers (AUTH listed in the EHLO reply).
	/// </summary>
	class MailServer : IDisposable
	{
		/// <summary>
		/// Synchronized because receiver threads append while the test thread snapshots it.
		/// </summary>
		public ArrayList log = ArrayList.Synchronized(new ArrayList());
		public int port;
		TcpListener listener;

		/// <summary>
		/// Port 0 lets the system pick a free port, which is read back into port.
		/// </summary>
		public MailServer() : this(IPAddress.Loopback, 0) { }

		public MailServer(IPAddress address, int port)
		{
			listener = new TcpListener(address, port);
			listener.Start();
			this.port = ((IPEndPoint) listener.LocalEndpoint).Port;
			// A background thread, so a blocked AcceptSocket never keeps the test process alive.
			new Thread(accept) { IsBackground = true }.Start();
		}

		void accept()
		{
			try
			{
				while (true)
				{
					// Blocks until a client connects; once Dispose stops the listener it throws,
					// and the catch ends the loop.
					Socket s = listener.AcceptSocket();
					LoggingReceiver r = new LoggingReceiver(log);
					r.addCommandParser("AUTH", new Answer("334 VXNlcm5hbWU6", log));
					// Each encoded line is its own command word, answered in turn to walk the
					// login exchange. It is added with false, unlike AUTH.
					r.addCommandParser("bWFpbGVy", new Answer("334 UGFzc3dvcmQ6", log), false);
					r.addCommandParser("c2VjcmV0", new Answer("235 Authenticated", log), false);
					// Assigning Socket starts the session (the client next reads the 220
					// greeting), so the parsers must be added before this line.
					r.Socket = s;
				}
			}
			catch (Exception)
			{
				// the listener was stopped
			}
		}

		/// <summary>Waits until n messages have been delivered and returns them.</summary>
		public string[] mail(int n)
		{
			ArrayList found = new ArrayList();
			// Polls up to 100 times at 50 ms, about five seconds. Each round rebuilds the list
			// from a snapshot, so concurrent appends can't break the enumeration.
			for (int i = 0; i < 100 && found.Count < n; i++)
			{
				Thread.Sleep(50);
				found.Clear();
				foreach (string entry in log.ToArray())
					if (entry.StartsWith("<@"))
						found.Add(entry);
			}
			// Deliveries keep log order, so index 0 is the first message delivered.
			Assert.Equal(n, found.Count);
			return (string[]) found.ToArray(typeof(string));
		}

		public void Dispose()
		{
			listener.Stop();
		}
	}

	/// <summary>The client side of a hand-written SMTP session.</summary>
	class Session
	{
		Stream stream;
		StreamReader reader;

		public Session(TcpClient c)
		{
			// A five-second read timeout makes a missing reply throw instead of hanging the test.
			c.ReceiveTimeout = 5000;
			stream = c.GetStream();
			reader = new StreamReader(stream, Encoding.ASCII);
		}

		public string reply()
		{
			string all = "", line;
			while ((line = reader.ReadLine()) != null)
			{
				all += line;
				// A line like "250-host" has '-' at index 3 and continues, while "250 AUTH" or a
				// short line ends the reply. Parts are joined with \n, so an EHLO reply reads
				// "250-host\n250 AUTH". At end of stream the text so far is returned, "" if
				// nothing came.
				if (line.Length < 4 || line[3] != '-')
					break;
				all += "\n";
			}
			return all;
		}

		public string send(string line)
		{
			// CRLF is appended to each command; a DATA body sent in one call already holds its own
			// CRLFs and the closing dot.
			byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\n");
			stream.Write(bytes, 0, bytes.Length);
			return reply();
		}
	}

	/// <summary>
	/// Keeps each message it is handed, and has another thread submit a bug report meanwhile,
	/// waiting a little for it.
	/// </summary>
	class ReportingMail : SendEmailInterface
	{
		public ArrayList sent = ArrayList.Synchronized(new ArrayList());
		public EmailBugReportAgent bugs;
		public Thread late;
		public void sendEmailMessage(IMessage m)
		{
			sent.Add(m.ToString());
			// Only the first message starts the late thread. Join(300) bounds the wait, so this
			// call returns even if the submit can't finish meanwhile; the test joins late fully
			// afterwards.
			if (late == null)
			{
				late = new Thread(() => bugs.submitBugReport("cy", "Arrived while mailing."));
				late.Start();
				late.Join(300);
			}
		}
	}

	/// <summary>Keeps what the Emailer prints.</summary>
	class RecordingEmailer : Emailer
	{
		public ArrayList lines = ArrayList.Synchronized(new ArrayList());
		/// <summary>
		/// Port 0 is passed, and the test below shows the Emailer then reaching port 25 of the
		/// host.
		/// </summary>
		public RecordingEmailer(string host) : base(host, 0) { }
		/// <summary>
		/// Overriding print captures the Emailer's status lines for assertions.
		/// </summary>
		public override void print(string s) { lines.Add(s); }
	}

	public class MailTests
	{
		static Message message(string from, string to, string subject, string body)
		{
			Message m = new Message();
			m.setHeaderInfo("From", from);
			// A null to leaves the header out, to build the case of a message with no To.
			if (to != null)
				m.setHeaderInfo("To", to);
			m.setHeaderInfo("Subject", subject);
			m.MessageData = body;
			return m;
		}

		static string sendEmail(int port, string more)
		{
			// more is placed inside the element, so callers can add attributes such as the login.
			return "<agent class='com.belrovex.email.SendEmailAgent' name='mail' smtp_host='127.0.0.1' smtp_port='" + port + "' smtp_sleep_ms='50' " + more + "/>";
		}

		/// <summary>The mail's date header, read as GMT, is the time now.</summary>
		static void dateIsNow(string mail)
		{
			// The "r" pattern is RFC 1123, ending in GMT, so the parsed value is compared with
			// UtcNow, allowing one minute either way.
			string date = Regex.Match(mail, "\ndate: ([^\n]*)\n").Groups[1].Value;
			DateTime sent = DateTime.ParseExact(date, "r", CultureInfo.InvariantCulture);
			Assert.InRange((DateTime.UtcNow - sent).TotalMinutes, -1, 1);
		}

		static TextRange all(string s)
		{
			StringTextBuffer b = new StringTextBuffer(s);
			// The range spans the whole buffer, from 0 to its length.
			return new TextRange(b, 0, b.Length);
		}

		[Fact]
		public void SendEmailAgentLogsInSendsQueuedMessagesAndReportsOneWithoutTo()
		{
			using (MailServer server = new MailServer())
			{
				SendEmailInterface se;
				using (Kernel k = new Kernel(sendEmail(server.port, "auth_username='mailer' auth_password='secret'")))
				{
					se = (SendEmailInterface) ServiceManager.getService("send_email");
					// Both To entries, one with a display name, become forward paths of a single
					// delivery.
					se.sendEmailMessage(message("Alice <alice@x.test>", "bob@x.test, Carol <carol@x.test>", "one", "Hi both.\n"));
					se.sendEmailMessage(message("alice@x.test", null, "lost", "Nobody.\n"));
					se.sendEmailMessage(message("alice@x.test", "c>d@x.test", "refused", "Bad recipient.\n"));
					se.sendEmailMessage(message("a>b@x.test", "bob@x.test", "refused", "Bad sender.\n"));
					se.sendEmailMessage(message("alice@x.test", "dave@x.test", "two", "Hi Dave.\n"));
					string[] mail = server.mail(2);
					// The log starts with the login: AUTH LOGIN, then the two encoded lines the
					// agent sent, each answered by MailServer's parsers.
					Assert.Equal(new object[] { "AUTH LOGIN", "bWFpbGVy", "c2VjcmV0" }, server.log.GetRange(0, 3).ToArray());
					Assert.Contains(":alice@x.test> <bob@x.test>,<carol@x.test>\n", mail[0]);
					Assert.Contains("From: Alice <alice@x.test>\nTo: bob@x.test, Carol <carol@x.test>\nSubject: one\n\nHi both.\n", mail[0]);
					Assert.Contains(":alice@x.test> <dave@x.test>\n", mail[1]);
					Assert.Contains("Subject: two\n\nHi Dave.\n", mail[1]);
					// Reports number messages by queue order, 1 to 5; messages 2, 3 and 4 are
					// rejected and only 1 and 5 arrive.
					Assert.Contains("Message 2 is missing \"To\" field.", k.reporter.Text);
					Assert.Contains("Message 3 could not be sent because the recipient email address is invalid", k.reporter.Text);
					// Message 3 only has a bad recipient, so it is not also reported for its
					// sender.
					Assert.DoesNotContain("Message 3 could not be sent because the sender", k.reporter.Text);
					Assert.Contains("Message 4 could not be sent because the sender email address is invalid", k.reporter.Text);
				}
			}

			// A server that takes one connection: after the refused recipient no new session can
			// be had, so the rest of the batch goes back to the queue, untried.
			TcpListener once = new TcpListener(IPAddress.Loopback, 0);
			once.Start();
			// The listener stops after its single accept, so every later connection attempt is
			// refused.
			new Thread(() => { Socket s = once.AcceptSocket(); once.Stop(); new LoggingReceiver(new ArrayList()).Socket = s; }) { IsBackground = true }.Start();
			using (Kernel k = new Kernel(sendEmail(((IPEndPoint) once.LocalEndpoint).Port, "")))
			{
				SendEmailInterface se = (SendEmailInterface) ServiceManager.getService("send_email");
				se.sendEmailMessage(message("alice@x.test", "c>d@x.test", "refused", "Bad recipient.\n"));
				se.sendEmailMessage(message("alice@x.test", "dave@x.test", "later", "Waits.\n"));
				// Polls about five seconds until the agent reports its disconnect.
				for (int i = 0; i < 100 && !k.reporter.Text.Contains("Disconnected from"); i++)
					Thread.Sleep(50);
				Assert.Contains("Cannot connect to 127.0.0.1", k.reporter.Text);
				Assert.DoesNotContain("Message 2 could not be sent", k.reporter.Text);
				Assert.DoesNotContain("Releasing SMTP socket", k.reporter.Text);
			}
		}

		[Fact]
		public void BugReportsArriveAsOneDigestPerRecipientOnWakeup()
		{
			using (MailServer server = new MailServer())
			using (Kernel k = new Kernel(sendEmail(server.port, "") +
				"<agent class='com.belrovex.email.EmailBugReportAgent' name='bugs' schedule='between 0:0:0-23:59:59 every 1s' reply_to='bugs@x.test' recipients='dev1@x.test, dev2@x.test'/>"))
			{
				EmailBugReportAgent bugs = (EmailBugReportAgent) ServiceManager.getService("bug_report");
				bugs.submitBugReport("ann", "The page is blank.");
				bugs.submitBugReport("ben", "Login fails.");
				// Both reports go into one digest, delivered once per recipient: two deliveries,
				// not four.
				string[] mail = server.mail(2);
				Assert.Contains(":bugs@x.test> <dev1@x.test>\n", mail[0]);
				Assert.Contains(":bugs@x.test> <dev2@x.test>\n", mail[1]);
				foreach (string m in mail)
				{
					Assert.Contains("subject: Bug Report - ", m);
					dateIsNow(m);
					// Each report is its name, a dash and a line of stamp, then its text. Reports
					// are separated by a blank line and kept in submission order.
					Assert.Matches("\nann - [^\n]*\nThe page is blank.\n\nben - [^\n]*\nLogin fails.\n", m);
				}
				bugs.wakeup();
				// The scheduled wakeup already emptied the queue, so this wakeup sends nothing and
				// the log line still appears exactly twice, once per recipient.
				Assert.Equal(2, k.reporter.Text.Split(new string[] { "Sending bug report to" }, StringSplitOptions.None).Length - 1);
			}

			// A report submitted while the digest is handed on is kept for the next one.
			ReportingMail reporting = new ReportingMail();
			// Registered by hand, so the agent finds it through send_email_service_name.
			ServiceManager.register("reporting_mail", reporting);
			try
			{
				using (new Kernel("<agent class='com.belrovex.email.EmailBugReportAgent' name='bugs' send_email_service_name='reporting_mail' recipients='dev@x.test'/>"))
				{
					reporting.bugs = (EmailBugReportAgent) ServiceManager.getService("bug_report");
					reporting.bugs.submitBugReport("ann", "The page is blank.");
					// This wakeup sends ann's report, and from inside sendEmailMessage the late
					// report arrives; the second wakeup sends that one as its own digest.
					reporting.bugs.wakeup();
					reporting.late.Join();
					reporting.bugs.wakeup();
					Assert.Equal(2, reporting.sent.Count);
					Assert.Contains("Arrived while mailing.", (string) reporting.sent[1]);
				}
			}
			finally
			{
				// Removed in finally so a failed assertion doesn't leave the entry in the shared
				// registry.
				ServiceManager.unregister("reporting_mail", reporting);
			}
		}

		[Fact]
		public void EmailReporterPassesLinesOnAndMailsThemTogetherOnWakeup()
		{
			using (MailServer server = new MailServer())
			using (Kernel k = new Kernel(
				"<agent class='com.belrovex.email.EmailReporter' name='reporter' reply_to='agents@x.test' recipients='ops@x.test'/>" +
				sendEmail(server.port, "")))
			{
				// The EmailReporter agent is installed as the default reporter; agent output still
				// reaches the kernel reporter at once and is also gathered for the digest.
				EmailReporter reporter = (EmailReporter) NK.DefaultReporter;
				Agent agent = (Agent) ServiceManager.getService("send_email");
				agent.println("all is well");
				agent.warning("disk is filling");
				agent.error("disk is full", new IOException("no space"));
				Assert.Contains("_mail: all is well", k.reporter.Text);
				Assert.Contains("_mail: disk is filling", k.reporter.Text);
				Assert.Contains("_mail: disk is full no space", k.reporter.Text);

				reporter.wakeup();
				string mail = server.mail(1)[0];
				Assert.Contains(":agents@x.test> <ops@x.test>\n", mail);
				// In the digest the agent name is followed by ']' for println, '?' for warning and
				// '!' for error; the exception message isn't on the digest line.
				Assert.Contains("_mail] all is well\n", mail);
				Assert.Contains("_mail? disk is filling\n", mail);
				Assert.Contains("_mail! disk is full\n", mail);
				dateIsNow(mail);

				// What is logged while the digest is sent goes into the next one.
				reporter.wakeup();
				// The second delivery overall holds the reporter's own line about sending the
				// first digest.
				Assert.Contains("reporter] Sending bug report to ops@x.test\n", server.mail(2)[1]);
			}
		}

		[Fact]
		public void EmailerSendsItsQueueToPort25OfTheHost()
		{
			using (MailServer server = new MailServer(IPAddress.Parse("127.0.0.2"), 25))
			{
				RecordingEmailer emailer = new RecordingEmailer("127.0.0.2");
				emailer.send(message("alice@x.test", "bob@x.test", "one", "First.\n"));
				// Without a To header the Emailer prints one "No headers found" line and goes on.
				// The refused recipient below is dropped too, and the last message still arrives.
				emailer.send(message("alice@x.test", null, "none", ""));
				emailer.send(message("alice@x.test", "c>d@x.test", "refused", ""));
				emailer.send(message("alice@x.test", "carol@x.test", "two", "Second.\n"));
				string[] mail = server.mail(2);
				Assert.Contains(":alice@x.test> <bob@x.test>\n", mail[0]);
				Assert.Contains("Subject: one\n\nFirst.\n", mail[0]);
				Assert.Contains(":alice@x.test> <carol@x.test>\n", mail[1]);
				Assert.Single(emailer.lines.ToArray(), line => ((string) line).StartsWith("No headers found"));
			}
		}

		[Fact]
		public void ReceiverAnswersEachCommandAndUsesAnAddedParser()
		{
			using (MailServer server = new MailServer())
			using (TcpClient c = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.3"), 0)))
			{
				c.Connect(IPAddress.Loopback, server.port);
				Session s = new Session(c);
				Assert.StartsWith("220 ", s.reply());
				Assert.StartsWith("250 ", s.send("NOOP"));
				string ehlo = s.send("EHLO client.x.test");
				Assert.StartsWith("250-", ehlo);
				Assert.EndsWith("\n250 AUTH", ehlo);
				// HELO after EHLO is refused with 503.
				Assert.StartsWith("503 ", s.send("HELO client.x.test"));
				Assert.Equal("250 <alice@x.test>... Sender OK", s.send("MAIL FROM:<alice@x.test>"));
				Assert.Equal("250 <bob@x.test>... Recipient OK", s.send("RCPT TO:<bob@x.test>"));
				Assert.Equal("550 bob... user unknown", s.send("VRFY bob"));
				// AUTH reaches the added Answer parser and gets its fixed reply without disturbing
				// the sender and recipient already given.
				Assert.Equal("334 VXNlcm5hbWU6", s.send("AUTH LOGIN"));
				Assert.StartsWith("354 ", s.send("DATA"));
				// The stuffed line "..dot" arrives as ".dot", and the lone "." ends DATA; CRLFs
				// are stored as \n.
				Assert.Equal("250 Message accepted for delivery", s.send("Subject: hi\r\n\r\n..dot\r\nbody\r\n."));
				Assert.Equal("250 Reset state", s.send("RSET"));
				Assert.StartsWith("221 ", s.send("QUIT"));
				string mail = server.mail(1)[0];
				Assert.Contains(":alice@x.test> <bob@x.test>\n", mail);
				Assert.EndsWith("\nSubject: hi\n\n.dot\nbody\n", mail);
				// The Received time is local, so its hour must equal DateTime.Now's hour.
				Assert.Equal(DateTime.Now.ToString("HH"), Regex.Match(mail, "with ESMTP; [^\n]* (\\d\\d):\\d\\d:\\d\\d ").Groups[1].Value);
				Assert.Contains("\nReceived: from 127.0.0.3 by ", mail);
				Assert.Contains("AUTH LOGIN", server.log.ToArray());
			}
		}

		[Fact]
		public void ReceiverRefusesCommandsOutOfOrder()
		{
			using (MailServer server = new MailServer())
			using (TcpClient c = new TcpClient("127.0.0.1", server.port))
			{
				Session s = new Session(c);
				s.reply();
				Assert.Equal("503 Need MAIL command", s.send("RCPT TO:<bob@x.test>"));
				Assert.Equal("503 Need MAIL command", s.send("DATA"));
				Assert.StartsWith("250 ", s.send("MAIL FROM:<alice@x.test>"));
				Assert.Equal("503 Need RCPT (Recipient)", s.send("DATA"));
				// The extra '<' makes the mailbox invalid, giving 553.
				Assert.Equal("553 Requested Action not taken; mailbox syntax incorrect", s.send("RCPT TO:<<bob@x.test>"));
				// A second MAIL resets the state, so the RCPT that follows needs MAIL again.
				Assert.Equal("503 Sender already specified... reset state", s.send("MAIL FROM:<alice@x.test>"));
				Assert.Equal("503 Need MAIL command", s.send("RCPT TO:<bob@x.test>"));
				Assert.Equal("500 Syntax error, command unrecognized", s.send("SEND"));
				Assert.StartsWith("221 ", s.send("QUIT"));
			}

			// disconnect() ends the session and the receiver's thread.
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			using (TcpClient c = new TcpClient("127.0.0.1", ((IPEndPoint) l.LocalEndpoint).Port))
			{
				LoggingReceiver r = new LoggingReceiver(new ArrayList());
				// Parsers are added before Socket is set, as the session starts on that
				// assignment.
				r.addCommandParser("BYE", new Hangup(r), false);
				r.Socket = l.AcceptSocket();
				l.Stop();
				Session s = new Session(c);
				Assert.StartsWith("220 ", s.reply());
				Assert.StartsWith("221 ", s.send("BYE"));
				// After disconnect the stream ends, so reply hits end of stream at once and
				// returns "".
				Assert.Equal("", s.reply());
				// IsAlive reflects the receiver's thread; it is polled for about five seconds
				// until it ends.
				for (int i = 0; i < 100 && r.IsAlive; i++)
					Thread.Sleep(50);
				Assert.False(r.IsAlive);
			}
		}

		[Fact]
		public void SenderReadsWholeRepliesAndStuffsDots()
		{
			using (MailServer server = new MailServer())
			using (TcpClient c = new TcpClient("127.0.0.1", server.port))
			{
				// The sender works on a TcpClient that is already connected to the server.
				ESMTPSender sender = new ESMTPSender(c);
				Assert.True(sender.sendEhlo());
				Assert.True(sender.sendRset());
				// Lines starting with '.' get an extra dot on the wire and the receiver strips it,
				// so the text arrives unchanged, including the lone '.' that would otherwise end
				// DATA early. The final "end" gains a newline.
				Assert.True(sender.sendMessage(message("alice@x.test", "bob@x.test", "dots", ".one\n.\n..two\nend")));
				Assert.EndsWith("\n\n.one\n.\n..two\nend\n", server.mail(1)[0]);
				sender.disconnect();
				// After disconnect, commands return false.
				Assert.False(sender.sendRset());
			}
		}

		[Fact]
		public void EmailHeaderReducesEachAddressForm()
		{
			ArrayList to = new ArrayList();
			// Display names, parenthesised comments, empty entries and bracketed text are dropped,
			// and the space in "dave @x.test" is removed.
			IEnumerator e = EmailHeader.getSendToUsers("To: Bob Smith <bob@x.test>, carol@x.test (Carol),,[desk] dave @x.test");
			while (e.MoveNext())
				to.Add(e.Current);
			Assert.Equal(new object[] { "bob@x.test", "carol@x.test", "dave@x.test" }, to.ToArray());
			// The header name matches in any case ("TO:"), and only the first address is returned.
			Assert.Equal("ann@x.test", EmailHeader.getSendToUser("TO: \"Ann\" <ann@x.test>, more"));
			Assert.Equal("bob@x.test:)", EmailHeader.getSendToUser("bob@x.test :) (Bob)"));
		}

		[Fact]
		public void EmailToolsChangeAndFindTextInBuffers()
		{
			Assert.Equal("a-b-c", EmailTools.change(",", "-", all("a,b,c")).Text);
			// Replacement matches case by default, so CAT stays; passing true ignores case.
			Assert.Equal("dog CAT", EmailTools.change("cat", "dog", all("cat CAT")).Text);
			Assert.Equal("dog dog", EmailTools.change("cat", "dog", all("cat CAT"), true).Text);

			TextRange t = all("<b>one</b> <B>two</b>");
			// The result includes both delimiters, and "<b>" also matches "<B>" unless false is
			// passed.
			Assert.Equal("<b>one</b>", EmailTools.textBetween("<b>", "</b>", t).Text);
			Assert.Equal("<B>two</b>", EmailTools.textBetween("<b>", "</b>", new TextRange(t.TextBuffer, 4, 21)).Text);
			// Ending at 20 cuts the last '>' of the 21-character string, so no closing tag is
			// found and null is returned.
			Assert.Null(EmailTools.textBetween("<b>", "</b>", new TextRange(t.TextBuffer, 4, 20)));
			Assert.Null(EmailTools.textBetween("<B>", "</B>", t, false));

			// Entities are removed whole, leaving the spaces around them.
			Assert.Equal("ab", EmailTools.stripSpecialChars("a&#60;b"));
			Assert.Equal("x  y", EmailTools.stripSpecialChars("x &amp; y"));
			Assert.Equal("x  y  z", EmailTools.stripSpecialChars("x &lt; y &gt; z"));
			// Angle brackets become entities and each \n becomes <BR>.
			Assert.Equal("a&lt;b&gt;<BR>c", EmailTools.fixForHTML("a<b>\nc"));
		}

		[Fact]
		public void EmailToolsFormatWrapNumbersAndAddresses()
		{
			// Lines break at spaces to fit width 10: "aaaa bbbb" is 9 characters and "aaaa bbbbb"
			// is exactly 10, so both fit.
			Assert.Equal("aaaa bbbb\ncccc dddd\neeee", EmailTools.formatWrap("aaaa bbbb cccc dddd eeee", 10));
			Assert.Equal("aaaa bbbbb\ncccc ddddd", EmailTools.formatWrap("aaaa bbbbb cccc ddddd", 10));
			// A word longer than the width gets its own line, unbroken, and text without spaces
			// stays whole.
			Assert.Equal("see\nhttp://example.test/a/very/long/path\nnow", EmailTools.formatWrap("see http://example.test/a/very/long/path now", 10));
			Assert.Equal("abcdefghijklmno", EmailTools.formatWrap("abcdefghijklmno", 5));
			// Two decimals by default, truncated rather than rounded: 2.999 gives 2.99 and 1.5
			// with 0 digits gives 1.
			Assert.Equal("2.99", EmailTools.formatDouble(2.999));
			// Trailing zeros are dropped unless true is passed, so 4.001 gives "4" and 1.5 with
			// true gives "1.500".
			Assert.Equal("4", EmailTools.formatDouble(4.001, 2));
			Assert.Equal("1", EmailTools.formatDouble(1.5, 0));
			Assert.Equal("1.500", EmailTools.formatDouble(1.5, 3, true));
			Assert.Equal("5.00", EmailTools.formatDouble(5.0, true));
			// Very small values come out in exponent form.
			Assert.Equal("1E-05", EmailTools.formatDouble(0.00001));
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// Under a culture with a comma decimal separator, the output still uses a point.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal("2.99", EmailTools.formatDouble(2.999));
				Assert.Equal("1.50", EmailTools.formatDouble(1.5, true));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}

			// First holds the address and Second the display name, whether the address sits in
			// angle brackets or parentheses.
			Pair p = EmailTools.parseEmailAddress("Bob Smith <bob@x.test>");
			Assert.Equal("bob@x.test", p.First);
			Assert.Equal("Bob Smith", p.Second);
			p = EmailTools.parseEmailAddress("(bob@x.test) \"Bob\"");
			Assert.Equal("bob@x.test", p.First);
			Assert.Equal("Bob", p.Second);
			// null gives the address "No Email", and a bare word without '@' is taken as the name.
			Assert.Equal("No Email", EmailTools.parseEmailAddress(null).First);
			Assert.Equal("nobody", EmailTools.parseEmailAddress(" nobody ").Second);
			Assert.Equal("@x.test", EmailTools.parseEmailAddress("@x.test").First);

			// Matched outer pairs of spaces, angle brackets, parentheses and quotes are removed
			// layer by layer; the mismatched "(a>" and a lone quote stay, and null gives "".
			Assert.Equal("a", EmailTools.stripEnds(" <(\"a\")> "));
			Assert.Equal("(a>", EmailTools.stripEnds("(a>"));
			Assert.Equal("", EmailTools.stripEnds(null));
			Assert.Equal("\"", EmailTools.stripEnds("\""));
		}

		[Fact]
		public void ESMTPExceptionNamesItsTypeAndInfo()
		{
			// The type name and code come first, and "; info: " follows only when info was given.
			// Code 99 has no name, leaving "ESMTPException ".
			Assert.Equal("ESMTPException TO (11); info: 550 no such user", new ESMTPException(ESMTPException.TO, "550 no such user").ToString());
			Assert.Equal("ESMTPException AUTH (20)", new ESMTPException(ESMTPException.AUTH).ToString());
			Assert.Equal("ESMTPException ", new ESMTPException(99).ToString());
		}
	}
}
