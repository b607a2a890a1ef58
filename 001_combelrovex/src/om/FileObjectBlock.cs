using System;
using System.Collections;
using System.IO;
using com.belrovex.util;

namespace com.belrovex.om
{
	/// <summary>
	/// A block is a header of headerLength bytes followed by a body. The header holds a tag long at
	/// 0, a parent index int at 8, a next index int at 12, and header data from 16. The body starts
	/// with a tag long. A positive tag is the length of a whole object stored from body offset 8.
	/// For chains, the tag is -1 for the first block, -2 for a middle block and -3 for the last,
	/// with a chunk length at 8 and data from 16.
	/// </summary>
	public class FileObjectBlock
	{
		/// <returns> the offset in bytes.
		/// 
		/// </returns>
		virtual protected internal long Offset
		{
			get
			{
				// Blocks follow the store's own header back to back. Example: with 1024-byte
				// blocks, index 3 starts 3072 bytes after the store header.
				return store.headerLength + store.BLOCK_SIZE * index;
			}
			
		}
		
		internal const bool print_debug_output = true, verbose = true;
		internal const bool printStackTraces = true;
		
		protected internal const int HEADER_TAG_OFFSET = 0;
		protected internal const int HEADER_PARENT_INDEX_OFFSET = 8;
		protected internal const int HEADER_NEXT_INDEX_OFFSET = 12;
		protected internal const int HEADER_DATA_OFFSET = 16;
		protected internal const int BODY_TAG_OFFSET = 0;
		protected internal const int BODY_DATA_OFFSET = 8;
		protected internal const int BODY_EXTENDED_DATA_OFFSET = 16;
		
		protected internal int headerLength;
		protected internal bool isEmpty;
		
		internal int index;
		
		internal FileObjectStore store;
		protected internal int parentBlockIndex = - 1;
		protected internal FileObjectBlock nextBlock;
		
		/// <summary>
		/// Each block has its own lock, so a write spanning several chain blocks is not locked as a
		/// whole.
		/// </summary>
		private System.Object WRITE_SYNC;
		
		/// <summary> if conservativeWithErrors is true, the Block will free itself in the
		/// event of an error. The downside is that read errors mask actual problems.
		/// if False, then it will be true that read errors aren't masked, and will
		/// probably result in infinate loops in your program.  If you're running
		/// OM as part of a larger system, leave it false so a master object won't
		/// crash; if you're writing simple access methods, turn it to true while
		/// figuring out your program flow, and then back to false when in production.
		/// </summary>
		public bool conservativeWithErrors = true;
		
		protected internal FileObjectBlock(FileObjectStore store, int index)
		{
			this.store = store;
			this.index = index;
			WRITE_SYNC = new System.Object();
			
			// The header takes a sixteenth of the block but at least 48 bytes, leaving room for
			// the 16 bytes of tag and indexes plus header data. Example: 1024 gives 64, while 512
			// gives 32, raised to 48. A block smaller than 48 bytes is only reported, not
			// rejected.
			headerLength = (int) store.BLOCK_SIZE / 16;
			if (headerLength < 48)
			{
				headerLength = 48;
				if (headerLength > store.BLOCK_SIZE)
				{
					this.error("Block size is too small for a header: " + store.BLOCK_SIZE);
				}
			}
		}
		
		/// <summary> updates isEmpty based on header info.
		/// 
		/// </summary>
		public virtual void updateFromFile()
		{
			try
			{
				// If the read fails, this value is neither -1 nor -2, so the block counts as
				// holding data.
				long dirtyFlag = - 124457;
				// for some reason, I need to do this...
				try
				{
					dirtyFlag = store.readLong(Offset);
				}
				catch (System.IO.IOException e)
				{
				}
				
				if (dirtyFlag == - 1)
				{
					// this object has a header...
					parentBlockIndex = store.readInt(Offset + HEADER_PARENT_INDEX_OFFSET);
					isEmpty = false;
				}
				else if (dirtyFlag == - 2)
				{
					// this block is empty
					isEmpty = true;
				}
				else
				{
					// this block contains object data...
					isEmpty = false;
				}
				
				try
				{
					dirtyFlag = store.readLong(Offset + headerLength);
				}
				catch (System.IO.IOException e)
				{
					// A value outside -1 and -2 keeps the chain from being followed after a failed
					// read.
					dirtyFlag = - 149835;
				}
				// Body tag -1 or -2 means the object continues, so the successor is loaded from
				// the header's next index.
				if (dirtyFlag < 0 && dirtyFlag > - 3)
				{
					// if this block has more blocks for the object...
					isEmpty = false;
					nextBlock = store.getBlock(store.readInt(Offset + HEADER_NEXT_INDEX_OFFSET));
				}
			}
			catch (System.ArgumentException e)
			{
				error("Exception caught while initializing block with index: " + index, e);
				// With conservativeWithErrors the block stays marked in use; otherwise it counts
				// as empty.
				isEmpty = !conservativeWithErrors;
			}
		}
		
		/// <summary> reads the header part of the current FileObjectBlock.
		/// 
		/// </summary>
		public virtual System.Object readHeader()
		{
			System.Object data = null;
			
			if (!isEmpty)
			{
				try
				{
					long firstValue = store.readLong(Offset);
					// A header tag of -1 marks a chain block, so this returns the parent
					// FileObjectBlock rather than header data. A missing or out-of-range parent
					// means the block is orphaned, so it frees itself.
					if (firstValue == - 1)
					{
						// this object has a header...
						parentBlockIndex = store.readInt(Offset + HEADER_PARENT_INDEX_OFFSET);
						
						try
						{
							data = store.getBlock(parentBlockIndex);
							if (data == null)
							{
								parentBlockIndex = - 1;
								error("WARNING: parent block not found in store file, assuming unlinked node and disposing myself.");
								dispose();
								return null;
							}
						}
						catch (System.IndexOutOfRangeException e)
						{
							parentBlockIndex = - 1;
							dispose();
							return null;
						}
						
						return data;
					}
					
					// No Object was written to this block header yet
					if (firstValue == - 2)
					{
						return null;
					}
					
					// Any other tag is the header data length, which must fit between offset 16
					// and the header's end. With headerLength 64 that is 48 bytes.
					if (firstValue < 0 || firstValue > (headerLength - HEADER_DATA_OFFSET))
					{
						error("Invalid header data length: " + firstValue + ", at block with index: " + index);
						return null;
					}
					
					sbyte[] serialized = store.readSBytes(Offset + HEADER_DATA_OFFSET, Offset + HEADER_DATA_OFFSET + firstValue);
					
					// attempt to unserialize first...
					try
					{
						data = ObjectSerializer.unserialize(serialized);
					}
					catch (System.IO.IOException ioe)
					{
						// ok, don't freak out here, try assuming it's a string...
						System.Text.StringBuilder sb = new System.Text.StringBuilder();
						
						System.Collections.IEnumerator ie = serialized.GetEnumerator();
						while (ie.MoveNext())
						{
							sb.Append(System.Convert.ToChar((sbyte) ie.Current));
						}
						
						data = sb.ToString();
					}
				}
				catch (System.ArgumentException e)
				{
					error("Exception caught while reading header.", e);
				}
				catch (System.IndexOutOfRangeException e)
				{
					error("Exception caught while reading header.", e);
				}
			}
			
			return data;
		}
		
		/// <summary> write the header info to the current FileObjectBlock.
		/// 
		/// </summary>
		public virtual bool writeHeader(System.Object data)
		{
			try
			{
				sbyte[] os = ObjectSerializer.serialize(data) as sbyte[];
				// The length goes into the tag slot, which writeHeader(int) fills with -1. A block
				// therefore holds either its own header data or a parent link, never both. Bytes 8
				// to 15 stay free for the indexes.
				if (os.Length > (headerLength - HEADER_DATA_OFFSET))
				{
					error("WARNING: header data exceeds the header length. Fixed header size is: " + (headerLength - HEADER_DATA_OFFSET) + ".");
					return false;
				}
				else
				{
					// Tag and data are written under one lock so another writer on this block
					// cannot interleave. Reads take no lock.
					lock (WRITE_SYNC)
					{
						store.writeLong(os.Length, Offset);
						store.writeBytes(os, Offset + HEADER_DATA_OFFSET);
					}
				}
			}
			catch (System.IO.IOException ioe)
			{
				error("Exception caught while writing header.", ioe);
				return false;
			}
			
			isEmpty = false;
			return true;
		}
		
		/// <summary> write that this is a header block, and which data block it belongs to, to the
		/// current FileObjectBlock (assumes that the serializable object has been
		/// written already).
		/// </summary>
		internal bool writeHeader(int parentIndex)
		{
			try
			{
				lock (WRITE_SYNC)
				{
					store.writeLong(- 1, Offset);
					store.writeInt(parentIndex, Offset + HEADER_PARENT_INDEX_OFFSET);
				}
				parentBlockIndex = parentIndex;
			}
			catch (System.ArgumentException e)
			{
				// Only ArgumentException is caught here, so I/O exceptions reach the caller.
				error("Exception caught while writing header.", e);
				return false;
			}
			
			isEmpty = false;
			return true;
		}
		
		/// <summary> reads the object part of the current FileObjectBlock.
		/// 
		/// </summary>
		public virtual System.Object readObject()
		{
			System.Object data = null;
			
			if (!isEmpty)
			{
				try
				{
					long firstValue = store.readLong(Offset + headerLength);
					
					if (firstValue == - 3)
					{
						// this is a non-data, ending block...
						error("Cannot read an Object from a block at the end of a chain, index=" + index);
					}
					else if (firstValue == - 2)
					{
						// this is a non-data block...
						error("Cannot read an Object from a block in the middle of a chain, index=" + index);
					}
					else if (firstValue == - 1)
					{
						// this is a data block, and there's more data contained in other blocks...
						firstValue = store.readLong(Offset + headerLength + 8);
						// The first chunk always fills the rest of the block, so a total below one
						// chunk's capacity cannot be a chain. Example: BLOCK_SIZE 1024 with
						// headerLength 64 gives 1024-(64+16)=944 bytes per chunk.
						if (firstValue < (store.BLOCK_SIZE - (headerLength + BODY_EXTENDED_DATA_OFFSET)) || firstValue > int.MaxValue)
						{
							error("Invalid Object data length: " + firstValue + ", at block with index: " + index);
							return null;
						}
						byte[] aggObj = new byte[(int) firstValue];
						
						// readBytes takes start and end positions, not a length. This range is the
						// first chunk, up to the block's end.
						byte[] readBytes = store.readBytes(Offset + headerLength + BODY_EXTENDED_DATA_OFFSET, Offset + store.BLOCK_SIZE);
						System.Array.Copy(readBytes, 0, aggObj, 0, readBytes.Length);
						
						// The successor fills aggObj from readBytes.Length onward, recursing along
						// the chain. Unserializing happens only after every part is read.
						if (nextBlock != null)
						{
							if (nextBlock.readBytes(aggObj, readBytes.Length))
							{
								data = ObjectSerializer.unserialize(StringTools.ToSByteArray(aggObj));
							}
							else
							{
								error("Cannot read the Object data in the next Block with index " + nextBlock.index + ".");
							}
						}
						else
						{
							// Without a cached successor, the header's next index is used. An
							// index the store rejects counts as no successor.
							int nextIndex = store.readInt(Offset + HEADER_NEXT_INDEX_OFFSET);
							try
							{
								nextBlock = store.getBlock(nextIndex);
							}
							catch (System.IndexOutOfRangeException oobe)
							{
								nextBlock = null;
							}
							
							if (nextBlock != null)
							{
								if (nextBlock.readBytes(aggObj, readBytes.Length))
								{
									data = ObjectSerializer.unserialize(StringTools.ToSByteArray(aggObj));
								}
								else
								{
									error("Cannot read the Object data in the next Block with index " + nextBlock.index + ".");
								}
							}
							else
							{
								error("Cannot find the next Block with the remaining Object data, this index is: " + index);
							}
						}
					}
					else if (firstValue > 0 && firstValue <= (store.BLOCK_SIZE - (headerLength + BODY_DATA_OFFSET)))
					{
						// contains just data, zero-wasted...
						byte[] readBytes = store.readBytes(Offset + headerLength + BODY_DATA_OFFSET, Offset + headerLength + BODY_DATA_OFFSET + firstValue);
						
						// attempt to unserialize first...
						try
						{
							data = ObjectSerializer.unserialize(StringTools.ToSByteArray(readBytes));
						}
						catch (System.IO.IOException ioe)
						{
							// ok, don't freak out here, try assuming it's a string...
							System.Text.StringBuilder sb = new System.Text.StringBuilder();
							
							System.Collections.IEnumerator ie = readBytes.GetEnumerator();
							while (ie.MoveNext())
							{
								sb.Append(System.Convert.ToChar(ie.Current));
							}
							
							data = sb.ToString();
						}
					}
					else
					{
						// Zero, as left by format(), or a length outside the single-block range
						// yields null.
						data = null;
					}
				}
				catch (System.ArgumentException e)
				{
					error("Exception caught while reading object.", e);
				}
			}
			
			return data;
		}
		
		/// <summary> The hit to read will be logged if necessary.
		/// 
		/// </summary>
		internal virtual bool readBytes(byte[] data, int offset)
		{
			bool ret = false;
			
			try
			{
				long obj_size = 0;
				long nextIndex = 0;
				byte[] temp;
				long firstValue = store.readLong(Offset + headerLength);
				
				if (firstValue == - 2)
				{
					// this is intermediate piece of data...
					obj_size = store.readLong(Offset + headerLength + BODY_DATA_OFFSET);
					if (obj_size < 0 || obj_size > (store.BLOCK_SIZE - (headerLength + BODY_EXTENDED_DATA_OFFSET)))
					{
						error("Invalid block data length: " + obj_size + ", at block with index: " + index);
						return false;
					}
					if (data.Length > obj_size + offset)
					{
						// return data beyond rest of data length is zeros
						temp = store.readBytes(Offset + headerLength + BODY_EXTENDED_DATA_OFFSET, Offset + headerLength + BODY_EXTENDED_DATA_OFFSET + obj_size);
						System.Array.Copy(temp, 0, data, offset, temp.Length);
						
						if (nextBlock != null)
						{
							if (nextBlock.readBytes(data, temp.Length + offset))
							{
								ret = true;
							}
							else
							{
								error("Cannot read the Object data in the next Block with index " + nextBlock.index + ".");
							}
						}
						else
						{
							nextIndex = store.readLong(Offset + HEADER_NEXT_INDEX_OFFSET);
							try
							{
								nextBlock = store.getBlock((int) nextIndex);
							}
							catch (System.IndexOutOfRangeException oobe)
							{
								nextBlock = null;
							}
							
							if (nextBlock != null)
							{
								if (nextBlock.readBytes(data, temp.Length + offset))
								{
									ret = true;
								}
								else
								{
									error("Cannot read the Object data in the next Block with index " + nextBlock.index + ".");
								}
							}
							else
							{
								error("Cannot find the next Block with the remaining Object data, this index is: " + index);
							}
						}
					}
					else if (data.Length == obj_size + offset)
					{
						// read data fits exactly
						temp = store.readBytes(Offset + headerLength + BODY_EXTENDED_DATA_OFFSET, Offset + headerLength + BODY_EXTENDED_DATA_OFFSET + obj_size);
						System.Array.Copy(temp, 0, data, offset, temp.Length);
						
						// The buffer ends exactly at this chunk, so the chain really ends here.
						// The tag becomes -3 and any successor is freed, so later reads stop at
						// this block.
						error("WARNING: Invalid block data header code: -2, should be -3. Attempting to correct...");
						
						// correct tag value...
						if (nextBlock != null)
						{
							nextBlock.dispose();
						}
						nextBlock = null;
						lock (WRITE_SYNC)
						{
							store.writeLong(- 3, Offset + headerLength);
						}
						
						ret = true;
					}
					else if (data.Length < obj_size + offset)
					{
						// oops! read data beyond the block it says it should be in...
						temp = store.readBytes(Offset + headerLength + BODY_EXTENDED_DATA_OFFSET, Offset + headerLength + BODY_EXTENDED_DATA_OFFSET + obj_size);
						// Only the bytes that fit in the buffer are copied and the rest of this
						// chunk is dropped. Without conservativeWithErrors, the chain is cut here
						// by retagging -3 and freeing what follows.
						System.Array.Copy(temp, 0, data, offset, data.Length - offset);
						// real copy the temp into obj to the end of the data length...
						
						print("WARNING: Data length is less than the total length of bytes in chain. Tag=(-2), Index=" + index);
						
						if (conservativeWithErrors)
						{
							error("Read failed! Corrupted Data Chain found! This index is: " + index);
							ret = false;
						}
						else
						{
							if (nextBlock != null)
							{
								nextBlock.dispose();
							}
							nextBlock = null;
							lock (WRITE_SYNC)
							{
								store.writeLong(- 3, Offset + headerLength);
							}
							
							ret = true;
						}
					}
				}
				else if (firstValue == - 3)
				{
					// this is last piece of data...
					obj_size = store.readLong(Offset + headerLength + BODY_DATA_OFFSET);
					if (obj_size < 0 || obj_size > (store.BLOCK_SIZE - (headerLength + BODY_EXTENDED_DATA_OFFSET)))
					{
						error("Invalid block data length: " + obj_size + ", at block with index: " + index);
						return false;
					}
					
					if (data.Length == obj_size + offset)
					{
						// read data fits exactly
						temp = store.readBytes(Offset + headerLength + BODY_EXTENDED_DATA_OFFSET, Offset + headerLength + BODY_EXTENDED_DATA_OFFSET + obj_size);
						System.Array.Copy(temp, 0, data, offset, temp.Length);
						ret = true;
					}
					else if (data.Length > obj_size + offset)
					{
						print("WARNING: Data length exceeds the total length of bytes in chain. Tag=(-3), Index=" + index);
						
						// error in how it was written... --- should be number of bytes in
						// a single block, if NOT, it needs to be fixed...
						if (obj_size == (store.BLOCK_SIZE - (headerLength + BODY_EXTENDED_DATA_OFFSET)))
						{
							temp = store.readBytes(Offset + headerLength + BODY_EXTENDED_DATA_OFFSET, Offset + headerLength + BODY_EXTENDED_DATA_OFFSET + obj_size);
							System.Array.Copy(temp, 0, data, offset, temp.Length);
							
							if (nextBlock != null)
							{
								error("WARNING: Invalid block data header code: -3, should be -2. Attempting to correct.");
								
								// correct tag value...
								lock (WRITE_SYNC)
								{
									store.writeLong(- 2, Offset + headerLength);
								}
								
								// try to read the next block data... possible next block corruption...
								if (nextBlock.readBytes(data, temp.Length + offset))
								{
									ret = true;
								}
								else
								{
									error("Cannot read the Object data in the next Block with index " + nextBlock.index + ".");
								}
							}
							else
							{
								// not to conservative, look for next Block if any
								if (!conservativeWithErrors)
								{
									// The stored next index of a block tagged as the chain's end
									// is followed only when conservativeWithErrors is false.
									nextIndex = store.readLong(Offset + HEADER_NEXT_INDEX_OFFSET);
									try
									{
										nextBlock = store.getBlock((int) nextIndex);
									}
									catch (System.IndexOutOfRangeException oobe)
									{
										nextBlock = null;
									}
									
									if (nextBlock != null)
									{
										error("WARNING: Invalid block data header code: -3, should be -2. Attempting to correct.");
										
										// correct tag value...
										lock (WRITE_SYNC)
										{
											store.writeLong(- 2, Offset + headerLength);
										}
										
										// try to read the next block data... possible next block corruption...
										if (nextBlock.readBytes(data, temp.Length + offset))
										{
											ret = true;
										}
										else
										{
											error("Cannot read the Object data in the next Block with index " + nextBlock.index + ".");
										}
									}
									else
									{
										error("Cannot find the next Block with the remaining Object data, this index is: " + index);
									}
								}
								else
								{
									error("Read failed! Corrupted Data Chain found! This index is: " + index);
									ret = false;
								}
							}
						}
						else
						{
							error("Read failed! Corrupted Data Chain found! This index is: " + index);
							ret = false;
						}
					}
					else if (data.Length < obj_size + offset)
					{
						// oops! read data beyond the block it says it should be in...
						print("WARNING: Data length is less than the total length of bytes in chain. Tag=(-3), Index=" + index);
						if (conservativeWithErrors)
						{
							error("Read failed! Corrupted Data Chain found! This index is: " + index);
							ret = false;
						}
						else
						{
							temp = store.readBytes(Offset + headerLength + BODY_EXTENDED_DATA_OFFSET, Offset + headerLength + BODY_EXTENDED_DATA_OFFSET + obj_size);
							System.Array.Copy(temp, 0, data, offset, data.Length - offset); // real copy the temp into obj to the end of the data length...
							
							ret = true;
						}
					}
				}
				else
				{
					error("Invalid block data header code: " + firstValue + ", at block with index: " + index);
				}
			}
			catch (System.ArgumentException e)
			{
				error("Exception caught while reading object.", e);
			}
			
			return ret;
		}
		
		/// <summary> write the Object data to the current FileObjectBlock.
		/// 
		/// </summary>
		public virtual bool writeObject(System.Object data)
		{
			bool hasData = false;
			
			try
			{
				sbyte[] oData = ObjectSerializer.serialize(data) as sbyte[];
				long oLength = oData.Length;
				
				// Objects larger than one block minus the 8-byte length are chained. Example with
				// BLOCK_SIZE 1024 and headerLength 64: one block holds 952 bytes. A 2000-byte
				// object goes out as 944 bytes here (tag -1), 944 in the next block (tag -2) and
				// 112 in the last (tag -3).
				if (oLength > (store.BLOCK_SIZE - (headerLength + BODY_DATA_OFFSET)))
				{
					// account for long being written in this block, all the rest go in
					// other blocks until no more data is left...
					sbyte[] currData = new sbyte[(int) (store.BLOCK_SIZE - (headerLength + BODY_EXTENDED_DATA_OFFSET))];
					System.Array.Copy(StringTools.ToByteArray(oData), 0, StringTools.ToByteArray(currData), 0, currData.Length);
					
					lock (WRITE_SYNC)
					{
						// The total length, not this chunk's length, goes at body offset 8.
						// readObject sizes its buffer from it.
						store.writeLong(- 1, Offset + headerLength);
						store.writeLong(oData.Length, Offset + headerLength + BODY_DATA_OFFSET);
						store.writeBytes(currData, Offset + headerLength + BODY_EXTENDED_DATA_OFFSET);
					}
					
					// A successor kept from an earlier chained write is reused before a free block
					// is taken.
					if (nextBlock == null)
					{
						nextBlock = store.NextFreeBlock;
					}
					if (nextBlock == null)
					{
						error("Cannot get a free block to write Object in, aborting.");
					}
					else
					{
						lock (WRITE_SYNC)
						{
							// The successor's index is recorded before its header is written. Its
							// header tag -1 names this block as parent, so each chain block points
							// back to its predecessor, not to the first block.
							store.writeInt(nextBlock.index, Offset + HEADER_NEXT_INDEX_OFFSET);
						}
						if (nextBlock.writeHeader(this.index))
						{
							if (nextBlock.writeObject(oData, currData.Length))
							{
								hasData = true;
								isEmpty = false;
							}
							else
							{
								error("Cannot write Object data to next Block with index: " + nextBlock.index);
							}
						}
						else
						{
							error("Cannot write header data to next Block with index: " + nextBlock.index);
						}
					}
				}
				else
				{
					lock (WRITE_SYNC)
					{
						store.writeLong(oLength, Offset + headerLength);
						store.writeBytes(oData, Offset + headerLength + BODY_DATA_OFFSET);
					}
					// A shorter rewrite would leave the old chain blocks orphaned, so they are
					// freed.
					if (nextBlock != null)
					{
						// clear next block...
						nextBlock.dispose();
						nextBlock = null;
					}
					hasData = true;
					isEmpty = false;
				}
			}
			catch (System.ArgumentException e)
			{
				error("Exception caught while writing Object data to file.", e);
			}
			
			return hasData;
		}
		
		/// <summary>
		/// Writes data from offset onward as a middle (-2) or last (-3) part of a chain. It is
		/// called on a block just linked to its predecessor through writeHeader(int).
		/// </summary>
		internal bool writeObject(sbyte[] data, int offset)
		{
			bool hasData = false;
			
			try
			{
				long dataLen = data.Length - offset;
				
				// The chunk capacity is 8 bytes less than a single-object block, because both a
				// tag and a length precede the data.
				if (dataLen > (store.BLOCK_SIZE - (headerLength + BODY_EXTENDED_DATA_OFFSET)))
				{
					// account for long being written in this block, all the rest go in
					// other blocks until no more data is left...
					sbyte[] currData = new sbyte[(int) (store.BLOCK_SIZE - (headerLength + BODY_EXTENDED_DATA_OFFSET))];
					System.Array.Copy(StringTools.ToByteArray(data), offset, StringTools.ToByteArray(currData), 0, currData.Length);
					
					lock (WRITE_SYNC)
					{
						store.writeLong(- 2, Offset + headerLength);
						store.writeLong(currData.Length, Offset + headerLength + BODY_DATA_OFFSET);
						store.writeBytes(currData, Offset + headerLength + BODY_EXTENDED_DATA_OFFSET);
					}

					
					if (nextBlock == null)
					{
						nextBlock = store.NextFreeBlock;
					}
					if (nextBlock == null)
					{
						error("Cannot get a free block to write Object in, aborting.");
					}
					else
					{
						lock (WRITE_SYNC)
						{
							store.writeInt(nextBlock.index, Offset + HEADER_NEXT_INDEX_OFFSET);
						}
						if (nextBlock.writeHeader(this.index))
						{
							if (nextBlock.writeObject(data, currData.Length + offset))
							{
								hasData = true;
								isEmpty = false;
							}
							else
							{
								error("Cannot write Object data to next Block with index: " + nextBlock.index);
							}
						}
						else
						{
							error("Cannot write header data to next Block with index: " + nextBlock.index);
						}
					}
				}
				else
				{
					// the rest of the data fits in this block...
					sbyte[] currData = new sbyte[(int) (data.Length - offset)];
					System.Array.Copy(StringTools.ToByteArray(data), offset, StringTools.ToByteArray(currData), 0, currData.Length);
					
					lock (WRITE_SYNC)
					{
						store.writeLong(- 3, Offset + headerLength);
						store.writeLong(currData.Length, Offset + headerLength + BODY_DATA_OFFSET);
						store.writeBytes(currData, Offset + headerLength + BODY_EXTENDED_DATA_OFFSET);
					}

					if (nextBlock != null)
					{
						// clear next block...
						nextBlock.dispose();
						nextBlock = null;
					}
					hasData = true;
					isEmpty = false;
				}
			}
			catch (System.ArgumentException e)
			{
				error("Exception caught while writing Object data to file.", e);
			}
			
			return hasData;
		}
		
		/// <summary> Dispose of the stuff in the FileObjectBlock to be reused...
		/// Also clear this block's header, thus dereferencing the whole object
		/// this block is a part of.
		/// </summary>
		public virtual void  dispose()
		{
			isEmpty = true;
			parentBlockIndex = - 1;
			try
			{
				// Only body tags -1 and -2 mean more blocks follow. A -3 block or a single-object
				// block ends the recursion. The body is left as it is, and only the header tag
				// marks the block free.
				long dirtyFlag = store.readLong(Offset + headerLength);
				
				if (dirtyFlag == - 1 || dirtyFlag == - 2)
				{
					// if header or 'first block' of object, must propogate the
					// freeing process to start there...
					if (nextBlock != null)
					{
						try
						{
							nextBlock.dispose();
						}
						catch (System.InvalidOperationException e)
						{
							error("Exception caught while disposing next Block.", e);
						}
						nextBlock = null;
					}
				}
			}
			catch (System.IO.IOException ioe)
			{
				if (conservativeWithErrors)
				{
					nextBlock = null;
				}
				else
				{
					// dispose on next one...
					if (nextBlock != null)
					{
						nextBlock.dispose();
						nextBlock = null;
					}
				}
			}
			
			try
			{
				lock (WRITE_SYNC)
				{
					// A header tag of -2 is what isFreeBlock and updateFromFile take as free.
					store.writeLong(- 2, Offset);
				}
			}
			catch (System.IO.IOException e)
			{
				error("Exception caught while writing dirty flag.", e);
				// With conservativeWithErrors, a block whose free tag could not be written is not
				// put on the free list.
				if (conservativeWithErrors)
				{
					return ;
				}
			}
			
			store.freeBlocks.Add(this);
		}
		
		protected internal virtual void  format()
		{
			// write a empty header to the block...
			sbyte[] b = new sbyte[(int) store.BLOCK_SIZE];
			// The block is zeroed first, leaving a body tag of 0, which readObject treats as no
			// object. Only then is it marked free.
			lock (WRITE_SYNC)
			{
				store.writeBytes(b, Offset);
				store.writeLong(- 2, Offset);
			}
			isEmpty = true;
		}
		
		/// <summary> tells whether this FileObjectBlock is free.
		/// 
		/// </summary>
		/// <returns> true, if it knows for sure, or says it is a free block
		/// and there is an error; false otherwise, or if conservativeWithErrors
		/// is true.
		/// </returns>
		public virtual bool isFreeBlock()
		{
			try
			{
				long dirtyFlag = store.readLong(Offset);
				return dirtyFlag == - 2;
			}
			catch (System.IO.IOException ioe)
			{
				error("Exception caught while reading dirty flag.", ioe);
			}
			
			// A read failure reports the block as free only when conservativeWithErrors is false.
			return ! conservativeWithErrors;
		}
		
		~FileObjectBlock()
		{
			store = null;
		}
		
		public  override bool Equals(System.Object o)
		{
			bool retVal = false;
			if (o is FileObjectBlock)
			{
				FileObjectBlock dbo = (FileObjectBlock) o;
				// Blocks are equal when they share store, index and header size.
				if (dbo.store.Equals(store) && dbo.index == index && dbo.headerLength == headerLength)
				{
					retVal = true;
				}
			}
			return retVal;
		}
		
		public  override int GetHashCode()
		{
			return System.String.Concat(store, index).GetHashCode();
		}
		
		protected internal virtual void  print(System.String s)
		{
			System.Console.Out.WriteLine("[FileObjectBlock(" + index + ")] " + s);
		}
		
		protected internal virtual void  error(System.String s)
		{
			System.Console.Error.WriteLine("{FileObjectBlock(" + index + ")} ERROR: " + s);
		}
		
		protected internal virtual void  error(System.String s, System.Exception e)
		{
			System.Console.Error.WriteLine("{FileObjectBlock(" + index + ")} " + e + " : " + s);
			SystemReporter.WriteStackTrace(e, System.Console.Error);
		}
		
		protected internal virtual void  debug(System.String s)
		{
			System.Console.Out.WriteLine("[FileObjectBlock(" + index + ")] DEBUG: " + s);
		}
	}
}
