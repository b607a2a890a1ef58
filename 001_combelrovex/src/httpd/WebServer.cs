namespace com.belrovex.httpd
{
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using Agent = com.belrovex.nk.Agent;
	using RequestAgentInterface = com.belrovex.nk.RequestAgentInterface;
	using ServiceManager = com.belrovex.nk.ServiceManager;
	using Props = com.belrovex.props.Props;
	using IThreadRunnable = com.belrovex.util.IThreadRunnable;
	using ThreadClass = com.belrovex.util.ThreadClass;

	/// <summary>
	/// Serves HTTP on the "port" property, one request per connection and each connection on its
	/// own thread. A PUT goes to the "http_put.agent" service, a request that "http_redirect.agent"
	/// redirects goes to it, any other to the request agent registered under the path, else 404.
	/// </summary>
	public class WebServer : Agent, IThreadRunnable
	{
		public const int CONTINUE = 100;

		protected internal TcpListener listener;
		protected internal ThreadClass thread;
		protected internal bool stopRunning;

		public override void initProps()
		{
			setDefault("port", "8080");
		}

		public override void start()
		{
			stopRunning = false;
			listener = new TcpListener(IPAddress.Any, getInteger("port"));
			listener.Start();
			thread = new ThreadClass(new System.Threading.ThreadStart(this.Run));
			thread.Start();
		}

		public override void stop()
		{
			stopRunning = true;
			listener.Stop();
		}

		/// <summary>
		/// Accepts connections until stop closes the listener.
		/// </summary>
		public virtual void Run()
		{
			while (!stopRunning)
			{
				try
				{
					Socket socket = listener.AcceptSocket();
					KTcpClient client = new KTcpClient();
					client.getSock().Close();
					client.setSock(socket);
					new ThreadClass(delegate { handleConnection(client); }).Start();
				}
				catch (Exception e)
				{
					if (!stopRunning)
						error("Cannot accept a connection", e);
				}
			}
		}

		/// <summary>
		/// Reads one request, hands it on as an HTTPAgentRequest and closes the connection.
		/// </summary>
		protected internal virtual void handleConnection(KTcpClient client)
		{
			try
			{
				NetworkStream stream = client.GetStream();
				string head = readHead(stream);
				int eol = head.IndexOf('\n');
				if (eol == -1)
					return;
				string[] requestLine = head.Substring(0, eol).Trim().Split(' ');
				string method = requestLine[0];
				string uri = requestLine.Length > 1 ? requestLine[1] : "/";
				int query = uri.IndexOf('?');
				string path = Uri.UnescapeDataString(query == -1 ? uri : uri.Substring(0, query));

				Props props = new Props();
				props.setProperty("request", head);
				HTTPAgentRequest request = new HTTPAgentRequest(props, stream, Console.OpenStandardError(), stream, client.getSock());
				request.HeadRequest = method.Equals("HEAD");
				// A PUT body stays in the stream for the PUT agent to read.
				string body = "";
				if (!method.Equals("PUT") && request.ContentLength > 0)
					body = readText(stream, request.ContentLength);
				if (query != -1)
					addParameters(props, uri.Substring(query + 1));
				if (request.getRequestHeader("content-type").ToLower().StartsWith("application/x-www-form-urlencoded"))
					addParameters(props, body);
				props.setProperty("request", head + body);
				props.setProperty("path", path);
				props.setProperty("host", request.getRequestHeader("host"));

				RequestAgentInterface handler;
				if (method.Equals("PUT"))
				{
					handler = ServiceManager.getService("http_put.agent") as RequestAgentInterface;
				}
				else
				{
					HTTPRedirectAgent redirector = ServiceManager.getService("http_redirect.agent") as HTTPRedirectAgent;
					if (redirector != null && redirector.isRedirected(path, request.getString("host")))
						handler = redirector;
					else
						handler = ServiceManager.getService(path) as RequestAgentInterface;
				}
				try
				{
					if (handler == null)
						request.print(getHTMLByCode(404));
					else
						handler.handleRequest(request);
				}
				catch (Exception e)
				{
					error("Request for " + path + " failed", e);
					if (!request.headerSent && !request.headerSending)
						request.print(getHTMLByCode(500));
				}
				request.close();
			}
			catch (Exception e)
			{
				error("Cannot serve a connection", e);
			}
			finally
			{
				client.Close();
			}
		}

		/// <summary>
		/// The request line and headers up to and with the blank line, one character per byte.
		/// </summary>
		private static string readHead(NetworkStream stream)
		{
			StringBuilder head = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) != -1)
			{
				head.Append((char) b);
				if (b == '\n' && (head.ToString().EndsWith("\n\n") || head.ToString().EndsWith("\r\n\r\n")))
					break;
			}
			return head.ToString();
		}

		private static string readText(NetworkStream stream, int length)
		{
			byte[] data = new byte[length];
			int count = 0, n;
			while (count < length && (n = stream.Read(data, count, length - count)) > 0)
				count += n;
			return Encoding.GetEncoding("iso-8859-1").GetString(data, 0, count);
		}

		/// <summary>
		/// One property per "name=value" pair of a query string or urlencoded form, both decoded.
		/// </summary>
		private static void addParameters(Props props, string text)
		{
			foreach (string pair in text.Split('&'))
			{
				int eq = pair.IndexOf('=');
				string name = WebUtility.UrlDecode(eq == -1 ? pair : pair.Substring(0, eq));
				if (name.Length > 0)
					props.setProperty(name, eq == -1 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1)));
			}
		}

		/// <summary>
		/// A whole response for the code: status line, headers, blank line and a small page. For
		/// CONTINUE only the status line and the blank line.
		/// </summary>
		public static string getHTMLByCode(int code)
		{
			if (code == CONTINUE)
				return "HTTP/1.1 100 Continue\r\n\r\n";
			string status = code + " " + getReason(code);
			string page = "<HTML><HEAD><TITLE>" + status + "</TITLE></HEAD><BODY><H1>" + status + "</H1></BODY></HTML>\n";
			return "HTTP/1.1 " + status + "\r\nContent-Type: text/html\r\nContent-Length: " + page.Length
				+ "\r\nConnection: close\r\n\r\n" + page;
		}

		private static string getReason(int code)
		{
			switch (code)
			{
				case 400: return "Bad Request";
				case 404: return "Not Found";
				case 417: return "Expectation Failed";
				case 500: return "Internal Server Error";
				default: return "Error";
			}
		}
	}
}
