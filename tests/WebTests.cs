/*
 * Runs the web server agent on a free loopback port together with page agents, then speaks raw
 * HTTP/1.1 over a TcpClient and asserts on the exact text returned. Start picks the port, stores
 * it in the port field and builds a Kernel with the server plus the given agents; Send, Get and
 * Post then use that field, so Start must come first in each test. Responses are read to the end
 * of the stream, relying on the server closing the connection after each reply. Text goes both
 * ways as single bytes, one per char.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using com.belrovex.nk;
using Xunit;

namespace Belrovex.Tests
{
	/// <summary>Throws from handleRequest, to see the web server answer 500.</summary>
	public class ThrowingPage : RequestAgent
	{
		/// <summary>
		/// Registers under /throw.agent so the server routes that path here, where the exception
		/// produces the 500 answer.
		/// </summary>
		public override void initProps() { setDefault("service_name", "/throw.agent"); }
		public override void handleRequest(AgentRequest request) { throw new InvalidOperationException("page broke"); }
	}

	/// <summary>The web server, the demo pages, PUT and redirects, started through NK and reached over loopback.</summary>
	public class WebTests
	{
		/// <summary>
		/// Latin-1 maps each byte 0-255 to the char of the same code, matching the plain
		/// byte-to-char cast in Read.
		/// </summary>
		static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");
		int port;

		/// <summary>
		/// Port 0 asks the system for a free port, which is read back and released for the server
		/// to bind.
		/// </summary>
		internal static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int p = ((IPEndPoint) l.LocalEndpoint).Port;
			l.Stop();
			return p;
		}

		Kernel Start(string agents)
		{
			port = FreePort();
			return new Kernel("<agent class='com.belrovex.httpd.WebServer' name='web' port='" + port + "'/>" + agents);
		}

		static void Write(Stream s, string text)
		{
			byte[] b = Latin1.GetBytes(text);
			s.Write(b, 0, b.Length);
		}

		/// <summary>Reads up to and with "until", or to the end of the stream when it is null.</summary>
		static string Read(Stream s, string until)
		{
			StringBuilder b = new StringBuilder();
			try
			{
				int c;
				// The marker is checked before each read, so reading stops right after it without
				// waiting for bytes the server has not sent; a null marker reads until the server
				// closes.
				while ((until == null || !b.ToString().EndsWith(until)) && (c = s.ReadByte()) != -1)
					b.Append((char) c);
			}
			catch (IOException)
			{
			}
			// A read timeout surfaces as IOException, and whatever arrived by then is returned for
			// the assertions to judge.
			return b.ToString();
		}

		string Send(string raw)
		{
			using (TcpClient c = new TcpClient("127.0.0.1", port))
			{
				NetworkStream s = c.GetStream();
				// Five seconds bounds each read, so a server that never closes yields a short
				// reply rather than a hung test.
				s.ReadTimeout = 5000;
				Write(s, raw);
				return Read(s, null);
			}
		}

		string Get(string target)
		{
			return Send("GET " + target + " HTTP/1.1\r\nHost: 127.0.0.1:" + port + "\r\n\r\n");
		}

		string Post(string target, string form)
		{
			// form.Length serves as the byte count because the form text is sent one byte per
			// char.
			return Send("POST " + target + " HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Type: application/x-www-form-urlencoded\r\n" +
				"Content-Length: " + form.Length + "\r\n\r\n" + form);
		}

		[Fact]
		public void ServesAPageHeadsItAndAnswers404And500()
		{
			using (Kernel k = Start("<agent class='SimplePage' name='simple' title='Hi there' body='Some body'/>" +
				"<agent class='Belrovex.Tests.ThrowingPage, Belrovex.Tests' name='throw'/>"))
			{
				string page = Get("/simple.agent");
				Assert.StartsWith("HTTP/1.1 200 Ok\r\nContent-Type: text/html\r\n", page);
				// The server closes each connection, and the HTML starts right after the blank
				// line.
				Assert.Contains("Connection: close\r\n\r\n<HTML>", page);
				Assert.Contains("<TITLE>Hi there</TITLE>", page);
				Assert.Contains("<P>Some body</P>", page);

				// HEAD gives the same status and headers, but the reply ends at the blank line
				// with no body.
				string head = Send("HEAD /simple.agent HTTP/1.1\r\nHost: x\r\n\r\n");
				Assert.StartsWith("HTTP/1.1 200 Ok\r\n", head);
				Assert.EndsWith("Connection: close\r\n\r\n", head);

				Assert.StartsWith("HTTP/1.1 404 Not Found\r\n", Get("/nothing.agent"));
				head = Send("HEAD /nothing.agent HTTP/1.1\r\nHost: x\r\n\r\n");
				Assert.StartsWith("HTTP/1.1 404 Not Found\r\n", head);
				Assert.EndsWith("\r\n\r\n", head);
				Assert.StartsWith("HTTP/1.1 500 Internal Server Error\r\n", Get("/throw.agent"));
				// The exception message reaches the reporter after the request path.
				Assert.Contains("Request for /throw.agent failed page broke", k.reporter.Text);
			}
			// Disposing the Kernel stops the web server, so connecting to its port now fails.
			Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
		}

		[Fact]
		public void SnoopListsParametersAndRequestProperties()
		{
			using (Start("<agent class='SnoopPage' name='snoop'/>"))
			{
				// %20 and + both decode to a space in parameter values.
				string page = Get("/snoop.agent?a=1&b=two%20words+more");
				Assert.Contains("<TD>a</TD><TD>1</TD>", page);
				Assert.Contains("<TD>b</TD><TD>two words more</TD>", page);
				Assert.Contains("<TD>path</TD><TD>/snoop.agent</TD>", page);
				Assert.Contains("<TD>host</TD><TD>127.0.0.1:" + port + "</TD>", page);
				// The raw request line is shown with & escaped as &amp;.
				Assert.Contains("<TD>request</TD><TD>GET /snoop.agent?a=1&amp;b=two%20words+more HTTP/1.1\r\n", page);
			}
		}

		[Fact]
		public void FormDemoRendersDefaultsThenSubmittedValuesEncoded()
		{
			using (Start("<agent class='FormDemoPage' name='form'/>"))
			{
				string page = Get("/formdemo.agent");
				Assert.Contains("<TITLE>Belrovex</TITLE>", page);
				Assert.Contains("<BODY BGCOLOR='FFFFFF'>", page);
				// With no parameters the page uses a white background and left alignment.
				Assert.Contains("VALUE='LEFT' CHECKED", page);

				// The submitted title is decoded and then HTML-escaped, so %3Cb%3E appears as
				// &lt;b&gt;.
				page = Get("/formdemo.agent?title=%3Cb%3EX&bg_color=00FF00&body_align=CENTER");
				Assert.Contains("<TITLE>&lt;b&gt;X</TITLE>", page);
				Assert.Contains("<BODY BGCOLOR='00FF00'>", page);
				Assert.Contains("<P ALIGN='CENTER'>", page);
				Assert.Contains("VALUE='CENTER' CHECKED", page);
			}
		}

		[Fact]
		public void PhonePageShowsTheFormAndLooksUpPostedNames()
		{
			using (Start("<agent class='PhonePage' name='phone'/>"))
			{
				string page = Get("/phone.agent");
				Assert.Contains("<FORM method=POST action=/phone.agent>", page);
				// A GET shows only the form; lookups happen on POST.
				Assert.DoesNotContain("phone number", page);
				Assert.Contains("The phone number for Pizza is: 555.010.0101", Post("/phone.agent", "name=Pizza"));
				// + in the posted name decodes to a space, and the extra opcode field leaves the
				// lookup unchanged.
				Assert.Contains("The phone number for Car Service is: 555.010.0102", Post("/phone.agent", "name=Car+Service&opcode=Find"));
				Assert.Contains("There was no phone number for Nobody.", Post("/phone.agent", "name=Nobody"));
			}
		}

		[Fact]
		public void PutWritesFilesAnswersContinueAndRefuses()
		{
			// A fresh directory per run keeps files from earlier runs from triggering the
			// overwrite refusal.
			string dir = Path.Combine(Path.GetTempPath(), "belrovex-put-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				// max_put_size allows bodies of at most 10 bytes, and overwriting starts switched
				// off.
				using (Start("<agent class='com.belrovex.httpd.HTTPPutAgent' name='put' html_directory='" + dir +
					"/' max_put_size='10' allow_overwriting='false'/>"))
				{
					// Success is 201 with no headers and a lone newline as the body.
					Assert.Equal("HTTP/1.1 201 File Created\r\n\r\n\n",
						Send("PUT /a.txt HTTP/1.1\r\nHost: x\r\nContent-Length: 5\r\n\r\nhello"));
					Assert.Equal("hello", File.ReadAllText(Path.Combine(dir, "a.txt")));

					using (TcpClient c = new TcpClient("127.0.0.1", port))
					{
						NetworkStream s = c.GetStream();
						s.ReadTimeout = 5000;
						// With Expect: 100-continue the server answers 100 before the body, so the
						// test reads up to the blank line and only then writes "abc".
						Write(s, "PUT /b.txt HTTP/1.1\r\nHost: x\r\nExpect: 100-continue\r\nContent-Length: 3\r\n\r\n");
						Assert.Equal("HTTP/1.1 100 Continue\r\n\r\n", Read(s, "\r\n\r\n"));
						Write(s, "abc");
						Assert.Equal("HTTP/1.1 201 File Created\r\n\r\n\n", Read(s, null));
					}
					Assert.Equal("abc", File.ReadAllText(Path.Combine(dir, "b.txt")));

					// Refused before the body is read, so none is sent.
					Assert.Equal("HTTP/1.1 204 Error\r\n\r\n\n", Send("PUT /big.txt HTTP/1.1\r\nHost: x\r\nContent-Length: 11\r\n\r\n"));
					// The same size with Expect is answered 417 instead of 100.
					Assert.StartsWith("HTTP/1.1 417 Expectation Failed\r\n",
						Send("PUT /big.txt HTTP/1.1\r\nExpect: 100-continue\r\nContent-Length: 11\r\n\r\n"));
					Assert.False(File.Exists(Path.Combine(dir, "big.txt")));
					// a.txt exists and overwriting is off, so this is refused and the file keeps
					// "hello".
					Assert.Equal("HTTP/1.1 204 Error\r\n\r\n\n", Send("PUT /a.txt HTTP/1.1\r\nHost: x\r\nContent-Length: 1\r\n\r\n"));
					Assert.Equal("hello", File.ReadAllText(Path.Combine(dir, "a.txt")));
					// A path that climbs out of the directory with .. is refused.
					Assert.Equal("HTTP/1.1 204 Error\r\n\r\n\n", Send("PUT /../escape.txt HTTP/1.1\r\nContent-Length: 1\r\n\r\n"));

					// A body that ends before Content-Length is not a created file.
					using (TcpClient c = new TcpClient("127.0.0.1", port))
					{
						NetworkStream s = c.GetStream();
						s.ReadTimeout = 5000;
						Write(s, "PUT /short.txt HTTP/1.1\r\nContent-Length: 10\r\n\r\nabc");
						// Closing the send side ends the body after 3 of the 10 announced bytes.
						c.Client.Shutdown(SocketShutdown.Send);
						Assert.Equal("HTTP/1.1 204 Error\r\n\r\n\n", Read(s, null));
					}

					// A file that another holder keeps locked is reported as not writable.
					((Agent) ServiceManager.getService("http_put.agent")).setProperty("allow_overwriting", "true");
					// FileShare.None keeps the server from opening a.txt while this stream stays
					// open.
					using (new FileStream(Path.Combine(dir, "a.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
						Assert.Equal("HTTP/1.1 204 Error\r\n\r\n\n", Send("PUT /a.txt HTTP/1.1\r\nHost: x\r\nContent-Length: 1\r\n\r\n"));
					Assert.Equal("hello", File.ReadAllText(Path.Combine(dir, "a.txt")));
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void RedirectAnswers302AndChecksTheTargetHost()
		{
			string file = Path.GetTempFileName();
			// This port is released right away and left without a listener, giving redirect
			// targets that cannot be reached.
			int closed = FreePort();
			try
			{
				// The port is chosen here rather than by Start because the redirect file must name
				// it before the Kernel starts.
				port = FreePort();
				string self = "http://127.0.0.1:" + port;
				// The first line points at a live page; the other two point at the port with no
				// listener.
				File.WriteAllText(file, self + "/old.agent=" + self + "/simple.agent\n" +
					self + "/gone.agent=http://127.0.0.1:" + closed + "/x\n" +
					"http://down.test>http://127.0.0.1:" + closed + "\n");
				using (new Kernel("<agent class='com.belrovex.httpd.WebServer' name='web' port='" + port + "'/>" +
					"<agent class='SimplePage' name='simple'/>" +
					"<agent class='com.belrovex.httpd.HTTPRedirectAgent' name='redirect' redirect_file='" + file + "'/>"))
				{
					string moved = Get("/old.agent");
					// A reachable target gives 302 with a Location header and a small HTML link.
					Assert.StartsWith("HTTP/1.1 302 Object Moved\r\nLocation: " + self + "/simple.agent\r\n", moved);
					Assert.Contains("<A HREF='" + self + "/simple.agent'>moved</A>", moved);
					// Targets on the unused port give 404 instead of a redirect, for a single page
					// and for the down.test host alike.
					Assert.StartsWith("HTTP/1.1 404 ", Get("/gone.agent"));
					Assert.StartsWith("HTTP/1.1 404 ", Send("GET /x HTTP/1.1\r\nHost: down.test\r\n\r\n"));
					// Paths without a redirect entry get 404, while the real page still answers
					// 200.
					Assert.StartsWith("HTTP/1.1 404 ", Get("/other.agent"));
					Assert.StartsWith("HTTP/1.1 200 ", Get("/simple.agent"));
				}
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
