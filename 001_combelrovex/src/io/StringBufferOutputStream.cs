/*
 * Gathers bytes written to it as text in the caller's StringBuilder, decoding them as UTF-8
 * through one Decoder kept for the stream's whole life. Only Write does any work; Flush does
 * nothing, and the length, position, read, seek and set-length members all throw
 * NotSupportedException.
 */
using System;
using System.IO;
using System.Text;

namespace com.belrovex.io
{
	/// <summary>
	/// A write-only stream that appends what is written, decoded as UTF-8 (the encoding of a
	/// StreamWriter made without one), to a StringBuilder.
	/// </summary>
	public class StringBufferOutputStream : Stream
	{
		private StringBuilder buffer;
		/// <summary>
		/// The decoder keeps a partly received character between Write calls, so a multi-byte
		/// character split across two writes is still decoded whole.
		/// </summary>
		private Decoder decoder = new UTF8Encoding(false).GetDecoder();

		public StringBufferOutputStream(StringBuilder buffer)
		{
			this.buffer = buffer;
		}

		public override void Write(byte[] bytes, int offset, int count)
		{
			// GetCharCount only sizes the array; GetChars then consumes the bytes. For example,
			// writing the two bytes of "é" one at a time appends nothing on the first write and
			// "é" on the second.
			char[] chars = new char[decoder.GetCharCount(bytes, offset, count)];
			decoder.GetChars(bytes, offset, count, chars, 0);
			buffer.Append(chars);
		}

		public override void Flush()
		{
		}

		public override bool CanRead
		{
			get
			{
				return false;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		public override long Length
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public override long Position
		{
			get
			{
				throw new NotSupportedException();
			}

			set
			{
				throw new NotSupportedException();
			}
		}

		public override int Read(byte[] bytes, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long length)
		{
			throw new NotSupportedException();
		}
	}
}
