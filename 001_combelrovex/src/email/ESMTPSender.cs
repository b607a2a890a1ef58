using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace com.belrovex.email
{
	/// <summary>
	/// The client side of an SMTP session on a connected TcpClient. The server's greeting is read
	/// by sendHelo or sendEhlo. The send methods return false when the server refuses a command or
	/// the connection breaks; sendMessage throws ESMTPException when the server refuses the sender
	/// (FROM) or a recipient (TO), with the reply as its info.
	/// </summary>
	public class ESMTPSender : IMessageSender
	{
		private TcpClient client;
		private StreamReader in_Renamed;
		private Stream out_Renamed;
		private bool greeted;

		public ESMTPSender(TcpClient client)
		{
			this.client = client;
			NetworkStream stream = client.GetStream();
			in_Renamed = new StreamReader(stream, Encoding.ASCII);
			out_Renamed = stream;
		}

		public virtual bool sendHelo()
		{
			return readGreeting() && command("HELO " + System.Net.Dns.GetHostName(), "250") != null;
		}

		public virtual bool sendEhlo()
		{
			return readGreeting() && command("EHLO " + System.Net.Dns.GetHostName(), "250") != null;
		}

		public virtual bool sendAuthLogin(String user, String password)
		{
			return command("AUTH LOGIN", "334") != null
				&& command(Convert.ToBase64String(Encoding.UTF8.GetBytes(user)), "334") != null
				&& command(Convert.ToBase64String(Encoding.UTF8.GetBytes(password)), "235") != null;
		}

		/// <summary>
		/// MAIL FROM the From address, RCPT TO each address of To, then the message's text after
		/// DATA, its lines ended by CRLF and those starting with "." given another one.
		/// </summary>
		public virtual bool sendMessage(IMessage m)
		{
			String reply = command("MAIL FROM:<" + EmailHeader.getSendToUser(m.getHeaderInfo("from")) + ">", null);
			if (reply == null)
				return false;
			if (!reply.StartsWith("250"))
				throw new ESMTPException(ESMTPException.FROM, reply);
			IEnumerator to = EmailHeader.getSendToUsers(m.getHeaderInfo("to"));
			while (to.MoveNext())
			{
				reply = command("RCPT TO:<" + to.Current + ">", null);
				if (reply == null)
					return false;
				if (!reply.StartsWith("250") && !reply.StartsWith("251"))
					throw new ESMTPException(ESMTPException.TO, reply);
			}
			if (command("DATA", "354") == null)
				return false;
			StringBuilder data = new StringBuilder();
			String[] lines = m.ToString().Replace("\r\n", "\n").Split('\n');
			int count = lines.Length;
			if (count > 1 && lines[count - 1].Length == 0)
				count--;
			for (int i = 0; i < count; i++)
				data.Append(lines[i].StartsWith(".") ? "." : "").Append(lines[i]).Append("\r\n");
			data.Append(".");
			return command(data.ToString(), "250") != null;
		}

		public virtual bool sendRset()
		{
			return command("RSET", "250") != null;
		}

		/// <summary>
		/// Sends QUIT and closes the connection; a connection already broken is only closed.
		/// </summary>
		public virtual void disconnect()
		{
			command("QUIT", "221");
			client.Close();
		}

		private bool readGreeting()
		{
			if (!greeted)
				greeted = check(readReply(), "220") != null;
			return greeted;
		}

		/// <summary>
		/// Sends one line and returns the server's reply, or null when the connection broke or
		/// the reply does not start with the expected code (when one is given).
		/// </summary>
		private String command(String line, String code)
		{
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(line + "\r\n");
				out_Renamed.Write(bytes, 0, bytes.Length);
				out_Renamed.Flush();
			}
			catch (Exception)
			{
				return null;
			}
			return check(readReply(), code);
		}

		private static String check(String reply, String code)
		{
			if (reply == null || (code != null && !reply.StartsWith(code)))
				return null;
			return reply;
		}

		/// <summary>
		/// Reads a reply with all its lines ("250-..." lines continue it), or null when the
		/// connection broke.
		/// </summary>
		private String readReply()
		{
			try
			{
				StringBuilder reply = new StringBuilder();
				String line;
				while ((line = in_Renamed.ReadLine()) != null)
				{
					reply.Append(line);
					if (line.Length < 4 || line[3] != '-')
						return reply.ToString();
					reply.Append("\n");
				}
			}
			catch (Exception)
			{
			}
			return null;
		}
	}
}
