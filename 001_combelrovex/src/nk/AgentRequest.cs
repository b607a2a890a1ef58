using System.IO;
using com.belrovex.props;
using com.belrovex.util;

namespace com.belrovex.nk
{
	/// <summary>
	/// A request handed to a RequestAgent: a Props sharing the container of the Props it is
	/// given, and an output stream that print and println write to, one byte per character.
	/// </summary>
	public class AgentRequest : Props
	{
		protected internal Props props;
		protected internal Stream outputStream;

		public AgentRequest(Props p, Stream outputStream, Stream errorStream) : base(p.PropsContainer)
		{
			this.props = p;
			this.outputStream = outputStream;
		}

		public virtual Props Props
		{
			get
			{
				return props;
			}
		}

		public virtual Stream OutputStream
		{
			get
			{
				return outputStream;
			}
		}

		public virtual void print(string s)
		{
			write(s);
		}

		public virtual void println(string s)
		{
			write(s + "\n");
		}

		public virtual void println()
		{
			write("\n");
		}

		private void write(string s)
		{
			byte[] bytes = StringTools.ToByteArray(s);
			outputStream.Write(bytes, 0, bytes.Length);
			outputStream.Flush();
		}
	}
}
