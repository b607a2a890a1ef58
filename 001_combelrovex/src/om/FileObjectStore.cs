using System;
using System.Collections;
using System.IO;
using System.Text;

namespace com.belrovex.om
{
	/// <summary>
	/// A file of equal blocks behind a header of one block size. The header holds the block size
	/// as a long at 0, then the length of the FileInfo string as an int at 8 and its UTF-8 bytes
	/// from 12. Block i starts at headerLength + i * BLOCK_SIZE. Numbers are little-endian, and
	/// every write goes to the file at once.
	/// </summary>
	public class FileObjectStore
	{
		public readonly long BLOCK_SIZE;
		public readonly long headerLength;
		
		/// <summary>
		/// Freed blocks, handed out again by NextFreeBlock before the file grows.
		/// </summary>
		public ArrayList freeBlocks = ArrayList.Synchronized(new ArrayList());
		
		private ArrayList blocks = new ArrayList();
		private FileStream file;
		private string fileInfo;
		
		/// <summary>
		/// Opens the file with its blocks, or starts it with blockSize and fileInfo when it is new
		/// or empty. The blocks whose header tag is -2 are free.
		/// </summary>
		public FileObjectStore(System.IO.FileInfo file, string fileInfo, long blockSize)
		{
			try
			{
				this.file = new FileStream(file.FullName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
			}
			catch (UnauthorizedAccessException e)
			{
				throw new IOException("Cannot open " + file.FullName, e);
			}
			
			if (this.file.Length == 0)
			{
				BLOCK_SIZE = headerLength = blockSize;
				this.file.SetLength(headerLength);
				writeLong(blockSize, 0);
				FileInfo = fileInfo;
				return ;
			}
			
			BLOCK_SIZE = headerLength = readLong(0);
			this.fileInfo = Encoding.UTF8.GetString(readBytes(12, 12 + readInt(8)));
			long count = (this.file.Length - headerLength) / BLOCK_SIZE;
			for (int i = 0; i < count; i++)
			{
				blocks.Add(new FileObjectBlock(this, i));
			}
			// Chains are followed only once every block exists. A free block keeps the body of its
			// last use, so its old chain is not followed.
			foreach (FileObjectBlock block in blocks)
			{
				if (block.isFreeBlock())
				{
					block.isEmpty = true;
					freeBlocks.Add(block);
				}
				else
				{
					block.updateFromFile();
				}
			}
		}
		
		public string FileInfo
		{
			get
			{
				return fileInfo;
			}
			
			set
			{
				byte[] b = Encoding.UTF8.GetBytes(value);
				if (12 + b.Length > headerLength)
				{
					throw new ArgumentException("FileInfo is longer than the store header: " + b.Length);
				}
				lock (file)
				{
					writeInt(b.Length, 8);
					write(b, 12);
				}
				fileInfo = value;
			}
		}
		
		/// <summary>
		/// A freed block first, else a new formatted block at the end of the file.
		/// </summary>
		public FileObjectBlock NextFreeBlock
		{
			get
			{
				lock (blocks)
				{
					lock (freeBlocks.SyncRoot)
					{
						if (freeBlocks.Count > 0)
						{
							FileObjectBlock free = (FileObjectBlock) freeBlocks[0];
							freeBlocks.RemoveAt(0);
							return free;
						}
					}
					FileObjectBlock block = new FileObjectBlock(this, blocks.Count);
					blocks.Add(block);
					block.format();
					return block;
				}
			}
		}
		
		/// <summary>
		/// The one block object for index; IndexOutOfRangeException past the last block.
		/// </summary>
		public FileObjectBlock getBlock(int index)
		{
			lock (blocks)
			{
				if (index < 0 || index >= blocks.Count)
				{
					throw new IndexOutOfRangeException("No block with index " + index + " of " + blocks.Count);
				}
				return (FileObjectBlock) blocks[index];
			}
		}
		
		public long readLong(long offset)
		{
			byte[] b = readBytes(offset, offset + 8);
			long value = 0;
			for (int i = 7; i >= 0; i--)
			{
				value = (value << 8) | b[i];
			}
			return value;
		}
		
		public int readInt(long offset)
		{
			byte[] b = readBytes(offset, offset + 4);
			return b[0] | b[1] << 8 | b[2] << 16 | b[3] << 24;
		}
		
		/// <summary>
		/// The bytes from start up to end; EndOfStreamException when the file ends before.
		/// </summary>
		public byte[] readBytes(long start, long end)
		{
			byte[] b = new byte[(int) (end - start)];
			lock (file)
			{
				file.Seek(start, SeekOrigin.Begin);
				int read = 0;
				while (read < b.Length)
				{
					int n = file.Read(b, read, b.Length - read);
					if (n <= 0)
					{
						throw new EndOfStreamException("File ends before offset " + end);
					}
					read += n;
				}
			}
			return b;
		}
		
		public sbyte[] readSBytes(long start, long end)
		{
			byte[] b = readBytes(start, end);
			sbyte[] s = new sbyte[b.Length];
			Buffer.BlockCopy(b, 0, s, 0, b.Length);
			return s;
		}
		
		public void writeLong(long value, long offset)
		{
			byte[] b = new byte[8];
			for (int i = 0; i < 8; i++)
			{
				b[i] = (byte) (value >> (8 * i));
			}
			write(b, offset);
		}
		
		public void writeInt(int value, long offset)
		{
			write(new byte[]{(byte) value, (byte) (value >> 8), (byte) (value >> 16), (byte) (value >> 24)}, offset);
		}
		
		public void writeBytes(sbyte[] data, long offset)
		{
			write(com.belrovex.util.StringTools.ToByteArray(data), offset);
		}
		
		private void write(byte[] b, long offset)
		{
			lock (file)
			{
				file.Seek(offset, SeekOrigin.Begin);
				file.Write(b, 0, b.Length);
				file.Flush();
			}
		}
		
		public void dispose()
		{
			file.Close();
		}
	}
}
