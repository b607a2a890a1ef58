using System;

namespace com.belrovex.util
{
	/// <summary>
	/// String and byte conversions shared by the agents.
	/// </summary>
	public class StringTools
	{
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
