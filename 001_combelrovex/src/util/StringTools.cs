using System;

namespace com.belrovex.util
{
	/// <summary>
	/// String and byte conversions shared by the agents.
	/// </summary>
	public class StringTools
	{
		/// <summary>
		/// Splits a string into the runs of characters between delimiters (whitespace unless given);
		/// empty runs give no token. Walked either with HasMoreTokens/NextToken or as an IEnumerator.
		/// </summary>
		public class Tokenizer : System.Collections.IEnumerator
		{
			private string text;
			private string delimiters;
			private int position;
			private object current;

			public Tokenizer(string text) : this(text, " \t\n\r\f")
			{
			}

			public Tokenizer(string text, string delimiters)
			{
				this.text = text;
				this.delimiters = delimiters;
			}

			public bool HasMoreTokens()
			{
				while (position < text.Length && delimiters.IndexOf(text[position]) != -1)
					position++;
				return position < text.Length;
			}

			public string NextToken()
			{
				if (!HasMoreTokens())
					throw new InvalidOperationException("No more tokens");
				int start = position;
				while (position < text.Length && delimiters.IndexOf(text[position]) == -1)
					position++;
				return text.Substring(start, position - start);
			}

			public bool MoveNext()
			{
				if (!HasMoreTokens())
					return false;
				current = NextToken();
				return true;
			}

			public object Current
			{
				get
				{
					return current;
				}
			}

			public void Reset()
			{
				position = 0;
				current = null;
			}
		}

		/// <summary>
		/// One byte per character, the low eight bits of each, so a length counted in characters
		/// is also the length in bytes.
		/// </summary>
		public static byte[] ToByteArray(string s)
		{
			byte[] bytes = new byte[s.Length];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = (byte) s[i];
			return bytes;
		}

		/// <summary>
		/// The same array seen as byte[], not a copy, so writes through either reach both.
		/// </summary>
		public static byte[] ToByteArray(sbyte[] s)
		{
			return (byte[]) (object) s;
		}

		/// <summary>
		/// The same array seen as sbyte[], not a copy.
		/// </summary>
		public static sbyte[] ToSByteArray(byte[] b)
		{
			return (sbyte[]) (object) b;
		}
	}
}
