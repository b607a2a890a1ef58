/*
 * Keeps named properties in the blocks of a FileObjectStore opened on a root file, with a
 * Hashtable from each name to a PropertyCache for its block. On construction, init walks the
 * blocks from 0 upward and rebuilds the map from each used block whose header is a string, so
 * names written earlier are found again. setProperty writes a new name as the block header before
 * its value. Values are read from a block once and then served from memory, and dispose releases
 * every block before the store itself.
 */
using System;
using System.Collections;
using System.IO;
using com.belrovex.props;

namespace com.belrovex.om
{
	public class FilePropsContainer : IPropsContainer
	{
		
	private void  InitBlock()
	{
		props = new System.Collections.Hashtable();
	}
		private const bool debug = false;
		
		internal Hashtable props;
		internal FileInfo rootfile;
		internal FileObjectStore store;
		internal bool listed;
		
		public string ObjectID
		{
			get
			{
				return store.FileInfo;
			}
			
			set
			{
				store.FileInfo = value;
			}
			
		}

		
		public FilePropsContainer(string rootdir) : this(new FileInfo(rootdir))
		{
		}
		
		public FilePropsContainer(FileInfo rootfile)
		{
			InitBlock();
			this.rootfile = rootfile;
			
			try
			{
				// An IOException is logged and then rethrown with its original stack, so no
				// container is returned without a store.
				store = new FileObjectStore(rootfile, "", 5120L);
			}
			catch (System.IO.IOException ioe)
			{
				error("Exception caught while creating ObjectStore for file: " + rootfile + ".", ioe);
				throw;
			}
			
			props = new Hashtable();
			
			init();
		}
		
		public virtual object getProperty(string s)
		{
			object o = null;
			
			PropertyCache pc = (PropertyCache) props[s];
			if (pc != null)
				o = pc.Value;
			
			return o;
		}
		
		public virtual bool removeProperty(string s)
		{
			bool ret = false;
			
			print("removing: " + s);
			PropertyCache pc = (PropertyCache) props[s];
			// The entry leaves the map before its block is disposed; an unknown name returns false
			// and disposes nothing.
			props.Remove(s);
			if (pc != null)
			{
				pc.dispose();
				ret = true;
			}
			
			return ret;
		}
		
		public virtual void  setProperty(string s, object o)
		{
			if (o == null)
			{
				removeProperty(s);
				return ;
			}
			
			PropertyCache pc;
			print("setting cache: " + s + " to " + o);
			
			pc = (PropertyCache) props[s];
			if (pc != null)
			{
				pc.writeValue(o);
				return ;
			}
			
			// A new name claims the store's next free block. The header is written first because
			// init keys each block by that header when the file is loaded again.
			pc = new PropertyCache(this, this.store.NextFreeBlock);
			
			pc.writeName(s);
			Props.PutElement(props, s, pc);
			pc.writeValue(o);
		}
		
		/// <summary>
		/// Copies the entries of ipc into this container, each written to its block.
		/// </summary>
		public virtual void  copy(IPropsContainer ipc)
		{
			string name;
			System.Collections.IEnumerator e;
			e = ipc.enumerateProps();
			while (e.MoveNext())
			{
				name = e.Current.ToString();
				setProperty(name, ipc.getProperty(name));
			}
		}
		
		public virtual System.Collections.IEnumerator enumerateProps()
		{
			return props.Keys.GetEnumerator();
		}
		
		protected internal virtual void  dispose()
		{
			System.Collections.IEnumerator e;
			string key;
			PropertyCache pc;
			
			e = enumerateProps();
			while (e.MoveNext())
			{
				key = e.Current.ToString();
				pc = (PropertyCache) props[key];
				pc.dispose();
			}
			
			store.dispose();
		}
		
		internal void  init()
		{
			FileObjectBlock fob = null;
			int block = 0;
			try
			{
				// Blocks are read in order until getBlock throws IndexOutOfRangeException, which
				// the catch below takes as the end of the store.
				while (true)
				{
					fob = store.getBlock(block++);
					if (!fob.isFreeBlock())
					{
						object header = fob.readHeader();
						// Blocks with a null or non-string header get no entry in the map.
						if (header != null)
						{
							if (header is string)
							{
								PropertyCache pc = new PropertyCache(this, fob);
								Props.PutElement(props, (string)header, pc);
							}
						}
					}
				}
			}
			catch (System.IndexOutOfRangeException)
			{
				// Done
			}
		}
		
		private void  print(string s)
		{
		}
		
		private void  error(string s, System.Exception e)
		{
			System.Console.Error.WriteLine("{FilePropsContainer} " + e + " : " + s);
            com.belrovex.util.SystemReporter.WriteStackTrace(e, System.Console.Error);
		}
		
		internal class PropertyCache
		{
			private void  InitBlock(FilePropsContainer enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private FilePropsContainer enclosingInstance;
			
			internal object val;
			internal FileObjectBlock block;
			
			public virtual object Name
			{
				get
				{
					return block.readHeader();
				}
				
			}
			
			public virtual object Value
			{
				get
				{
					// The block is read only on first use and the result is kept in val; a null
					// result is read again on the next call.
					if (val == null)
					{
						val = block.readObject();
					}
					
					return val;
				}
				
			}
			
			public FilePropsContainer Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public PropertyCache(FilePropsContainer enclosingInstance, FileObjectBlock block)
			{
				InitBlock(enclosingInstance);
				this.block = block;
			}
			
			public virtual bool writeName(string name)
			{
				// Locking on this cache keeps two writes to the same block from running at once.
				System.Threading.Monitor.Enter(this);
				bool result;
				try
				{
					result = block.writeHeader(name);
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
				return result;
			}
			
			public virtual bool writeValue(object newValue)
			{
				System.Threading.Monitor.Enter(this);
				bool result;
				try
				{
					// val tracks the write, so the next Value read is served from memory, not the
					// file.
					this.val = newValue;
					result = block.writeObject(newValue);
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
				return result;
			}
			
			public virtual void  dispose()
			{
				block.dispose();
			}
		}
	}
}
