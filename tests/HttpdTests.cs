/*
 * Checks the httpd helpers: HTTPAgentRequest parsing a raw request held in props and shaping its
 * response on an in-memory stream, session cookies under a running kernel, redirect rules read
 * from a file, and the text built by HTTPRequest, HTTPResponse and HTMLFormWriter.
 */
using System;
using System.IO;
using System.Text;
using com.belrovex.httpd;
using com.belrovex.nk;
using com.belrovex.om;
using com.belrovex.props;
using Xunit;

namespace Belrovex.Tests
{
	/// <summary>The rules of the httpd library classes.</summary>
	public class HttpdTests
	{
		static HTTPAgentRequest Request(string raw, MemoryStream output)
		{
			Props p = new Props();
			p.setProperty("request", raw);
			// One stream fills both stream arguments; the tests read back what the request writes
			// to it.
			return new HTTPAgentRequest(p, output, output);
		}

		static string Text(MemoryStream m)
		{
			// ISO-8859-1 maps each byte to one character, so a raw byte such as 0xE9 comes back as
			// é.
			return Encoding.GetEncoding("iso-8859-1").GetString(m.ToArray());
		}

		[Fact]
		public void AgentRequestReadsHeadersCookiesBodyAndDates()
		{
			// Header names match case-insensitively, the indented "  y" line continues the first
			// Accept, and repeated Accept values are joined with spaces into "x y z".
			HTTPAgentRequest r = Request("POST /x HTTP/1.1\r\nHost: a\r\nAccept: x\r\n  y\r\nAccept: z\r\n" +
				"Cookie: a=1; b; c=x=y\r\nContent-length: 3\r\nIf-Modified-Since: Tue, 02 Jan 2024 03:04:05 GMT\r\n\r\nabc", new MemoryStream());
			Assert.Equal("a", r.getRequestHeader("HOST"));
			Assert.Equal("x y z", r.getRequestHeader("accept"));
			Props cookies = r.Cookies;
			Assert.Equal("1", cookies.getString("a"));
			// A cookie without '=' gets NO_VALUE, and c=x=y splits only at the first '='.
			Assert.Equal("NO_VALUE", cookies.getString("b"));
			Assert.Equal("x=y", cookies.getString("c"));
			Assert.Equal("abc", r.RequestBody);
			Assert.EndsWith("GMT", r.RequestHeaders);
			Assert.Equal(3, r.ContentLength);
			Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc), r.IfModifiedSince.ToUniversalTime());

			// Bare "\n" line ends also close the headers, and everything after the first blank
			// line is body, later blank lines included.
			r = Request("GET / HTTP/1.0\n\nbody\r\n\r\nmore", new MemoryStream());
			Assert.Equal("body\r\n\r\nmore", r.RequestBody);
			Assert.Equal("GET / HTTP/1.0", r.RequestHeaders);
			// Missing headers give ContentLength -1, a zero IfModifiedSince, no cookies and a null
			// session id.
			Assert.Equal(-1, r.ContentLength);
			Assert.Equal(0, r.IfModifiedSince.Ticks);
			Assert.Empty(r.Cookies.Keys);
			Assert.Null(r.getSessionID());
		}

		[Fact]
		public void AgentRequestDetectsBrowsers()
		{
			HTTPAgentRequest r = Request("GET / HTTP/1.1\r\nUser-Agent: Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)\r\n\r\n", new MemoryStream());
			r.detectBrowsers();
			// Matching flags become true properties and the version is kept as text; flags for
			// other families are not set at all, hence the hasProperty checks.
			Assert.True(r.getBoolean("compatible_browser") && r.getBoolean("windows_browser"));
			Assert.True(r.getBoolean("windows_nt_browser") && r.getBoolean("windows_xp_browser"));
			Assert.Equal("6.0", r.getString("msie_version"));
			Assert.False(r.hasProperty("mozilla_browser") || r.hasProperty("linux_browser"));

			r = Request("GET / HTTP/1.1\r\nUser-Agent: Mozilla/5.0 (X11; Linux x86_64)\r\n\r\n", new MemoryStream());
			r.detectBrowsers();
			Assert.Equal("5.0", r.getString("mozilla_version"));
			Assert.True(r.getBoolean("x11_browser") && r.getBoolean("linux_browser"));
			Assert.False(r.hasProperty("msie_browser") || r.hasProperty("windows_browser"));
		}

		[Fact]
		public void AgentRequestGeneratesOrPassesHeadersAndBuffers()
		{
			MemoryStream m = new MemoryStream();
			HTTPAgentRequest r = Request("GET / HTTP/1.1\r\n\r\n", m);
			r.setProperty("content_type", "text/plain");
			r.addCookie("k=v");
			r.println("hi");
			r.println("there");
			string text = Text(m);
			// Output not starting with a status line gets one generated header block before it:
			// status 200, Content-Type from content_type, the added cookie, Date, Connection:
			// close and a blank line.
			Assert.StartsWith("HTTP/1.1 200 Ok\r\nContent-Type: text/plain\r\nSet-Cookie: k=v\r\nDate: ", text);
			Assert.EndsWith("\r\nConnection: close\r\n\r\nhi\nthere\n", text);

			m = new MemoryStream();
			r = Request("GET / HTTP/1.1\r\n\r\n", m);
			// Output that starts with a status line is passed through as written.
			r.print("HTTP/1.1 404 Nope\r\n");
			r.print("X: y\r\n");
			r.print("\r\n");
			r.println("gone");
			Assert.Equal("HTTP/1.1 404 Nope\r\nX: y\r\n\r\ngone\n", Text(m));

			m = new MemoryStream();
			r = Request("GET / HTTP/1.1\r\n\r\n", m);
			r.bufferOutput = true;
			r.println("hello");
			// Buffered output reaches the stream only at close, which adds Content-Length 6, the
			// byte count of "hello\n", and the default type text/html.
			Assert.Equal(0, m.Length);
			r.close();
			text = Text(m);
			Assert.StartsWith("HTTP/1.1 200 Ok\r\nContent-Length: 6\r\nContent-Type: text/html\r\n", text);
			Assert.EndsWith("\r\n\r\nhello\n", text);

			m = new MemoryStream();
			r = Request("HEAD / HTTP/1.1\r\n\r\n", m);
			r.HeadRequest = true;
			r.bufferOutput = true;
			r.print("HTTP/1.1 200 Ok\r\n\r\nabcd");
			r.close();
			// For HEAD the buffered body's length, 4 for "abcd", is still reported, but the body
			// is dropped.
			Assert.Equal("HTTP/1.1 200 Ok\r\nContent-Length: 4\r\n\r\n", Text(m));

			m = new MemoryStream();
			r = Request("GET / HTTP/1.1\r\n\r\n", m);
			r.bufferOutput = true;
			r.print("HTTP/1.1 200 Ok\n\nhi");
			r.close();
			// Content-Length is inserted after the status line with CRLF, while the caller's bare
			// "\n\n" is kept.
			Assert.Equal("HTTP/1.1 200 Ok\r\nContent-Length: 2\r\n\nhi", Text(m));

			m = new MemoryStream();
			r = Request("HEAD / HTTP/1.1\r\n\r\n", m);
			r.HeadRequest = true;
			r.println("HTTP/1.1 200 Ok\r\nX: y\r\n\r\nbody");
			Assert.Equal("HTTP/1.1 200 Ok\r\nX: y\r\n\r\n", Text(m));
		}

		[Fact]
		public void AgentRequestSetsTheSessionCookie()
		{
			// The kernel runs the object and session managers inside the block and is disposed at
			// its end, which DefaultSessionManager relies on.
			using (new Kernel("<agent class='com.belrovex.om.ObjectManager' name='om'/>" +
				"<agent class='com.belrovex.om.SessionManager' name='sm'/>"))
			{
				SessionManagerInterface sm = SessionManager.DefaultSessionManager;
				string id = sm.createSession();
				sm.getSessionProps(id).setProperty("path", "/");

				MemoryStream m = new MemoryStream();
				HTTPAgentRequest r = Request("GET / HTTP/1.1\r\nCookie: other=1; sid=" + id + "\r\n\r\n", m);
				// The id comes from the named cookie even when another cookie precedes it; without
				// a name, session_id is read.
				Assert.True(r.setSessionCookie(sm, "sid"));
				r.println("x");
				Assert.Contains("\r\nSet-Cookie: sid=" + id + "; path=/\r\n", Text(m));

				m = new MemoryStream();
				r = Request("GET / HTTP/1.1\r\nCookie: session_id=" + id + "\r\n\r\n", m);
				Assert.True(r.setSessionCookie(sm));
				r.println("x");
				Assert.Contains("\r\nSet-Cookie: session_id=" + id + "; path=/\r\n", Text(m));

				r = Request("GET / HTTP/1.1\r\nCookie: sid=unknown\r\n\r\n", new MemoryStream());
				// An unknown id, or no session_id cookie at all, gives false.
				Assert.False(r.setSessionCookie(sm, "sid"));
				Assert.False(r.setSessionCookie(sm));
			}
		}

		[Fact]
		public void RedirectFileFormsRules()
		{
			string file = Path.GetTempFileName();
			// Lines are key=target, or key>target for a prefix rule; a line starting with # is
			// ignored, so c.example is not redirected.
			File.WriteAllText(file,
				"#http://c.example/c=http://z.example/\n" +
				"/old=http://a.example/new\n" +
				"http://h.example/p=http://b.example/q\n" +
				"http://d.example:80/p=http://d2.example/\n" +
				"http://w.example/>http://c.example\n" +
				"http://r.example:81/x=http://one.example/\n" +
				"http://r.example:81/x=http://two.example/\n");
			try
			{
				using (new Kernel("<agent class='com.belrovex.httpd.HTTPRedirectAgent' name='r' check_hosts='false' redirect_file='" + file + "'/>"))
				{
					HTTPRedirectAgent agent = (HTTPRedirectAgent) ServiceManager.getService("http_redirect.agent");
					// A path-only rule applies to any host, with or without a port, and a rule
					// written with port 80 also matches the host without one.
					Assert.True(agent.isRedirected("/old", "any.example:8080"));
					Assert.True(agent.isRedirected("/old", "any.example"));
					Assert.True(agent.isRedirected("/p", "h.example"));
					Assert.True(agent.isRedirected("/p", "d.example"));
					Assert.True(agent.isRedirected("/anything", "w.example"));
					Assert.False(agent.isRedirected("/c", "c.example"));
					Assert.False(agent.isRedirected("/q", "h.example"));

					Assert.Equal("http://c.example/anything", Location(agent, "/anything", "w.example"));
					Assert.Equal("http://d2.example/", Location(agent, "/p", "d.example"));
					Assert.Equal("http://a.example/new", Location(agent, "/old", "any.example:8080"));
					Assert.Equal("http://a.example/new", Location(agent, "/old", "any.example"));
					// Two rules for one key are used in turn, so repeated requests alternate
					// between one and two.
					Assert.Equal("http://one.example/", Location(agent, "/x", "r.example:81"));
					Assert.Equal("http://two.example/", Location(agent, "/x", "r.example:81"));
					Assert.Equal("http://one.example/", Location(agent, "/x", "r.example:81"));
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		static string Location(HTTPRedirectAgent agent, string path, string host)
		{
			MemoryStream m = new MemoryStream();
			Props p = new Props();
			p.setProperty("path", path);
			p.setProperty("host", host);
			agent.handleRequest(new AgentRequest(p, m, m));
			string text = Text(m);
			Assert.StartsWith("HTTP/1.1 302 Object Moved\r\nLocation: ", text);
			// 10 is the length of "Location: ", so this takes the header value up to its CRLF.
			int start = text.IndexOf("Location: ") + 10;
			return text.Substring(start, text.IndexOf("\r\n", start) - start);
		}

		[Fact]
		public void HTTPRequestWritesItsText()
		{
			HTTPRequest r = new HTTPRequest("/x");
			Assert.Equal("GET /x\r\n\r\n", r.ToString());
			r.requestType = HTTPRequest.POST_REQUEST_TYPE;
			r.host = " h ";
			r.contentType = "text/plain";
			r.addHeader(" X ", " y ");
			r.requestData = "abc";
			// Other request types add HTTP/1.0 and Connection; host and header text is trimmed,
			// and Content-length 3 comes from requestData, which is followed by CRLF.
			Assert.Equal("POST /x HTTP/1.0\r\nConnection: close\r\nHost: h\r\nContent-type: text/plain\r\nX: y\r\nContent-length: 3\r\n\r\nabc\r\n", r.ToString());
			r.useCarraigeReturns = false;
			r.connection = HTTPRequest.KEEP_ALIVE_CONNECTION;
			r.requestType = HTTPRequest.HEAD_REQUEST_TYPE;
			r.requestData = null;
			// useCarraigeReturns false makes every line end "\n", and with no data no
			// Content-length is written.
			Assert.Equal("HEAD /x HTTP/1.0\nConnection: Keep-Alive\nHost: h\nContent-type: text/plain\nX: y\n\n", r.ToString());
			Assert.True(r.Equals(r) && !r.Equals(new HTTPRequest("/x")));

			r = new HTTPRequest("/up");
			r.requestType = HTTPRequest.PUT_REQUEST_TYPE;
			r.dataSource = new MemoryStream(new byte[] { (byte) 'd', 0xE9, (byte) 't', (byte) 'a' });
			r.requestDataLength = 2;
			MemoryStream m = new MemoryStream();
			StreamWriter w = new StreamWriter(m);
			Assert.True(r.writeRequest(w));
			// requestDataLength 2 limits the body to the first two bytes of dataSource.
			Assert.Equal("PUT /up HTTP/1.0\r\nConnection: close\r\nContent-length: 2\r\n\r\nd\u00e9", Text(m));
		}

		[Fact]
		public void HTTPResponseGathersRepeatedHeaders()
		{
			HTTPResponse r = new HTTPResponse();
			Assert.Null(r.getHeader("x"));
			r.addHeader("Set-Cookie", "a");
			// Names match case-insensitively and repeated values come back in the order added; an
			// unknown name gives null.
			Assert.Equal(new string[] { "a" }, r.getHeader("SET-COOKIE"));
			r.addHeader("set-cookie", "b");
			r.addHeader("SET-cookie", "c");
			Assert.Equal(new string[] { "a", "b", "c" }, r.getHeader("Set-Cookie"));
			Assert.Null(r.getHeader("other"));
		}

		[Fact]
		public void HTMLFormWriterEncodesValues()
		{
			StringBuilder b = new StringBuilder();
			HTMLFormWriter w = new HTMLFormWriter(b);
			w.writeField("<L>", "n<", "v\"&'", 5);
			w.writeCheckbox("C", "a&b\"c<", true, "t");
			w.writeHiddenField("h", "<x>");
			Props p = new Props();
			p.setProperty("k<", "v&");
			w.writeProps(p);
			// The label is written as given; names and values escape <, ", & and ', the checkbox
			// name escapes & and " but keeps <, and the props table escapes keys and values beside
			// each value's type name.
			Assert.Equal("<TR>\n<TD ALIGN=RIGHT NOWRAP><L>:</TD>\n" +
				"<TD><INPUT name=\"n&lt;\" value=\"v&quot;&amp;&#39;\" size=5></TD>\n</TR>\n" +
				"<TR><TD ALIGN=RIGHT VALIGN=BOTTOM>C:</TD>\n" +
				"<TD VALIGN=BOTTOM><INPUT type=CHECKBOX name=\"a&amp;b&quot;c<\" CHECKED></TD>\n</TR>\n" +
				"<INPUT type=HIDDEN name=\"h\" value=\"&lt;x&gt;\">\n" +
				"<TABLE BORDER>\n<TR>\n<TH>Key<TH>Value<TH>Class\n" +
				"<TR><TD>k&lt;</TD><TD>v&amp;</TD><TD>System.String</TD></TR>\n</TABLE>\n", b.ToString());

			// Only the SHA-256 digest of the password goes into the form.
			string secretHash = "2bb1b87d13acad6621975845e70f331de99e587ba9d7a8235e210fccde5a0411";
			b.Length = 0;
			w.writeLoginFields("ann", "secret");
			Assert.Equal("<INPUT type=HIDDEN name=\"login_user\" value=\"ann\">\n<INPUT type=HIDDEN name=\"login_hash\" value=\"" + secretHash + "\">\n", b.ToString());
			p.setProperty("name", "ann");
			p.setProperty("password", "secret");
			// writeButton turns the name and password props into the same login_hash field, there
			// with an unquoted name attribute.
			w.writeButton("/go", "Go", "op", p);
			Assert.Contains("<INPUT type=HIDDEN name=login_hash value=\"" + secretHash + "\">\n", b.ToString());
		}
	}
}
