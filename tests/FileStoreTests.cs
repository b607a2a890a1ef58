/*
 * Exercises the block file store. Props written through a FilePropsContainer are read back by a
 * fresh container on the same file. FileObjectStore tests check the on-disk block layout, the
 * chaining of large values over several blocks, and the reuse of freed blocks without growing the
 * file.
 */
using System;
using System.IO;
using com.belrovex.om;
using com.belrovex.props;
using com.belrovex.util;
using Xunit;

namespace Belrovex.Tests
{
	public class FileStoreTests
	{
		// With 1024-byte blocks the store header is 1024 bytes and each block header 64.
		const long Size = 1024, Head = 64;

		/// <summary>
		/// File offset where a block begins, past the store header: block 0 is at 1024 and block 2
		/// at 3072.
		/// </summary>
		static long at(int block) { return Size + Size * block; }

		static long length(string path) { return new FileInfo(path).Length; }

		[Fact]
		public void PropsKeptInABlockFileAreReadBackByANewContainer()
		{
			string path = Path.GetTempFileName();
			try
			{
				FilePropsContainer c = new FilePropsContainer(path);
				Props p = new Props(c);
				DateTime when = new DateTime(2024, 5, 6, 7, 8, 9);
				string big = new string('x', 13000) + "end";
				p.setProperty("name", "Pizza");
				p.setInteger("count", 42);
				p.setProperty("when", when);
				p.setProperty("big", big);
				Props more = new Props();
				more.setProperty("copied", "yes");
				// copy brings in the one key of a plain in-memory Props, making five keys with the
				// four set above.
				c.copy(more.PropsContainer);
				c.ObjectID = "store-1";

				FilePropsContainer c2 = new FilePropsContainer(path);
				Props q = new Props(c2);
				Assert.Equal("store-1", c2.ObjectID);
				Assert.Equal(5, q.Keys.Count);
				Assert.Equal("yes", q.getProperty("copied"));
				Assert.Equal("Pizza", q.getProperty("name"));
				Assert.Equal(42, q.getProperty("count"));
				Assert.Equal(when, q.getProperty("when"));
				Assert.Equal(big, q.getProperty("big"));

				// This length is the yardstick: the rewrites below must fit into blocks freed by
				// removals rather than append new ones.
				long size = length(path);
				Assert.True(q.removeProperty("big"));
				q.setProperty("big2", new string('y', 12000));
				Assert.Equal(size, length(path));
				q.setProperty("big2", "small");
				q.setProperty("other", new string('z', 9000));
				Assert.Equal(size, length(path));

				Props r = new Props(new FilePropsContainer(path));
				Assert.Null(r.getProperty("big"));
				Assert.Equal("small", r.getProperty("big2"));
				Assert.Equal(9000, r.getString("other").Length);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void AValueThatFillsOneBlockExactlyReadsBack()
		{
			string path = Path.GetTempFileName();
			try
			{
				// 4767 characters serialize to 4792 bytes, all that one default block holds
				string full = new string('f', 4767);
				Props p = new Props(new FilePropsContainer(path));
				p.setProperty("full", full);
				Assert.Equal(full, p.getProperty("full"));
				// Read back through the writing container and through a new one, so the exact-fit
				// boundary is checked on disk too.
				Assert.Equal(full, new Props(new FilePropsContainer(path)).getProperty("full"));
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void ChainedBlocksCarryTagsAndLengthsAndReadBackAfterReopening()
		{
			string path = Path.GetTempFileName();
			try
			{
				byte[] value = new byte[2000];
				new Random(1).NextBytes(value);
				long total = ObjectSerializer.serialize(value).Length;
				// With 1024-byte blocks each chunk carries 1024 - 64 - 16 = 944 payload bytes
				// after its tag and length longs, so the serialized 2000 bytes take three chained
				// blocks.
				FileObjectStore store = new FileObjectStore(new FileInfo(path), "info", Size);
				FileObjectBlock first = store.NextFreeBlock;
				Assert.True(first.writeHeader("k"));
				Assert.True(first.writeObject(value));

				// first chunk: tag -1 with the total length; then -2 and -3 with chunk lengths
				Assert.Equal(-1, store.readLong(at(0) + Head));
				// Only the first chunk's length field holds the whole serialized size; the others
				// hold their own chunk's size, the last one what remains after two full chunks of
				// 944.
				Assert.Equal(total, store.readLong(at(0) + Head + 8));
				Assert.Equal(1, store.readInt(at(0) + 12));
				Assert.Equal(-1, store.readLong(at(1)));
				Assert.Equal(0, store.readInt(at(1) + 8));
				Assert.Equal(-2, store.readLong(at(1) + Head));
				Assert.Equal(Size - Head - 16, store.readLong(at(1) + Head + 8));
				Assert.Equal(-3, store.readLong(at(2) + Head));
				Assert.Equal(total - 2 * (Size - Head - 16), store.readLong(at(2) + Head + 8));
				store.dispose();

				// Though reopened with another block size and empty info, the store reports 1024
				// and "info", so the values saved in its header win over the constructor
				// arguments.
				store = new FileObjectStore(new FileInfo(path), "", 4096);
				Assert.Equal(Size, store.BLOCK_SIZE);
				Assert.Equal("info", store.FileInfo);
				Assert.Equal("k", store.getBlock(0).readHeader());
				Assert.Equal(value, (byte[]) store.getBlock(0).readObject());
				Assert.Same(store.getBlock(0), store.getBlock(1).readHeader());
				Assert.Same(store.getBlock(1), store.getBlock(2).readHeader());
				Assert.Throws<IndexOutOfRangeException>(() => store.getBlock(3));
				store.dispose();
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void LongHeadersAreRefusedAndFreedBlocksAreFoundFreeAgain()
		{
			string path = Path.GetTempFileName();
			try
			{
				FileObjectStore store = new FileObjectStore(new FileInfo(path), "", Size);
				FileObjectBlock block = store.NextFreeBlock;
				Assert.False(block.writeHeader(new string('h', 40)));
				Assert.True(block.isFreeBlock());

				// raw bytes that are no serialized object read back as text
				store.writeLong(5, at(0) + Head);
				// The long 5 and the bytes of "hello" go straight into block 0's data area,
				// bypassing writeObject, so readObject has to fall back to text.
				store.writeBytes(StringTools.ToSByteArray(StringTools.ToByteArray("hello")), at(0) + Head + 8);
				Assert.True(block.writeHeader("k"));
				Assert.Equal("hello", block.readObject());
				Assert.Throws<IOException>(() => ObjectSerializer.unserialize(new sbyte[] { 1, 2, 3 }));

				// a chain of three rewritten small frees its two other blocks
				Assert.True(block.writeObject(new byte[2000]));
				FileObjectBlock other = store.NextFreeBlock;
				// Blocks 1 and 2 still belong to block 0's chain, so the next free block is a new
				// one at index 3.
				Assert.Same(store.getBlock(3), other);
				Assert.True(other.writeHeader("o"));
				// Rewriting block 0 with a one-block value releases blocks 1 and 2, while block 3,
				// holding its own header, stays in use.
				Assert.True(block.writeObject("small"));
				Assert.True(store.getBlock(1).isFreeBlock());
				Assert.True(store.getBlock(2).isFreeBlock());
				store.dispose();

				store = new FileObjectStore(new FileInfo(path), "", Size);
				Assert.Equal(2, store.freeBlocks.Count);
				Assert.Equal("small", store.getBlock(0).readObject());
				// a new chain of three takes both freed blocks and one new block
				long size = length(path);
				byte[] value = new byte[2000];
				new Random(2).NextBytes(value);
				FileObjectBlock head = store.NextFreeBlock;
				Assert.Same(store.getBlock(1), head);
				Assert.True(head.writeHeader("n"));
				Assert.True(head.writeObject(value));
				Assert.Empty(store.freeBlocks);
				// The chain uses blocks 1 and 2 plus one appended block, so the file grows by
				// exactly one block and the free list ends empty.
				Assert.Equal(size + Size, length(path));
				store.dispose();
				store = new FileObjectStore(new FileInfo(path), "", Size);
				Assert.Equal(value, (byte[]) store.getBlock(1).readObject());
				store.dispose();
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
