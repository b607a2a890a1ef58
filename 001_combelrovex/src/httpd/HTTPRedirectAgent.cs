/*
 * Maps request hosts and paths to redirect targets read from a text file, and answers each request
 * with a 302 to the chosen target or with a 404 page. readRedirectFile fills a RedirectHash, where
 * a key holds one target or a list that getRedirect rotates through. When check_hosts is on,
 * getRedirect skips targets that the last probe found down. start registers the agent, loads the
 * file and starts a thread whose Run probes every target after initial_wait_time and then every
 * check_interval milliseconds, recording UP or DOWN per host and port. stop sets stopRunning and
 * pulses syncObject, so the thread leaves its wait and exits.
 */
namespace com.belrovex.httpd
{
	using System;
	using System.Collections;
	using AgentRequest = com.belrovex.nk.AgentRequest;
	using RequestAgent = com.belrovex.nk.RequestAgent;
	using ServiceManager = com.belrovex.nk.ServiceManager;
	using StringTools = com.belrovex.util.StringTools;
	using IThreadRunnable = com.belrovex.util.IThreadRunnable;
	using ThreadClass = com.belrovex.util.ThreadClass;
	using System.Net.Sockets;
	using System.Text;
	using Application = System.Windows.Forms.Application;
	
	public class HTTPRedirectAgent:RequestAgent, IThreadRunnable
	{
		/// <summary>
		/// readRedirectFile replaces this table on each call. handleRequest, isRedirected and the
		/// probe thread all read through this field.
		/// </summary>
		private RedirectHash redirects;
		/// <summary>
		/// Set by stop. Run tests it inside the syncObject lock before each wait.
		/// </summary>
		protected internal bool stopRunning;

		protected internal ThreadClass thread;

        /// <summary>
        /// Monitor for the probe thread's timed waits. stop pulses it to cut a wait short.
        /// </summary>
        protected internal System.Object syncObject;

        public HTTPRedirectAgent()
            : base()
        {
            InitBlock();
        }
        private void  InitBlock()
        {
            syncObject = new System.Object();
        }
		public override void  initProps()
		{
			setProperty("service_name", "http_redirect.agent");
			setDefault("redirect_file", Application.StartupPath + System.IO.Path.DirectorySeparatorChar + "http.redirect");
			// Times are in milliseconds: 300000 is five minutes between probe rounds, and 60000 is
			// one minute before the first round.
			setDefault("check_interval", "300000");
			setDefault("initial_wait_time", "60000");
			setDefault("check_hosts", "true");
			setDefault("default_port", "80");
		}
		
		public override void  start()
		{
			register();
			// The table is loaded before the thread starts. With check_hosts on, put probes each
			// target with a TCP connect as it is added, so start returns only after those connects
			// finish.
			readRedirectFile();
			try
			{
				thread = new ThreadClass(new System.Threading.ThreadStart(this.Run));
				thread.Start();
			}
			catch (System.ArgumentException e)
			{
				error("Argument exception while starting redirector thread", e);
			}
		}
		
		public override void  stop()
		{
			unregister();
            // The flag is set before the pulse, and Run checks it under the same lock. So Run
            // either sees the flag before waiting or is already waiting and is woken by the pulse.
            stopRunning = true;
            lock (syncObject)
            {
                System.Threading.Monitor.PulseAll(syncObject);
            }
		}
		
		public virtual void  readRedirectFile()
		{
			// A fresh table is built on each call, so the targets and probe results from an
			// earlier load are dropped.
			redirects = new RedirectHash(this);
			System.IO.StreamReader in_Renamed = null;
			try
			{
                string[] lines = System.IO.File.ReadAllLines(getString("redirect_file"));

                foreach (string line in lines)
				{
					if (!line.StartsWith("#"))
					{
						int index = line.IndexOf("=");
						if (index != - 1)
						{
							System.String key = line.Substring(0, (index) - (0)).Trim();
							if (key.Length > 0)
							{
								// A key that appears on several lines gathers all its targets into
								// one list through put.
								redirects.put(key, line.Substring(index + 1));
							}
						}
						else
						{
							index = line.IndexOf(">");
							if (index != - 1)
							{
								System.String key = line.Substring(0, (index) - (0)).Trim();
								if (key.Length > 0)
								{
									if (key[key.Length - 1] == '/')
									{
										key = key.Substring(0, (key.Length - 1) - (0));
									}
									redirects.put("*" + key, line.Substring(index + 1));
								}
							}
						}
					}
				}
				
				debug("Redirect Hash:\n" + redirects.ToString());
			}
			catch (System.Exception e)
			{
				// A missing or unreadable file is logged and leaves the new table empty, so every
				// request then gets the 404 page.
				error("Problems with redirect file: " + getString("redirect_file"), e);
			}
			finally
			{
				if (in_Renamed != null)
					in_Renamed.Close();
			}
		}
		
		public override void  handleRequest(AgentRequest request)
		{
			System.IO.Stream socketOut = request.OutputStream;
			System.String path = request.getString("path");
			System.String host = request.getString("host");
			
			try
			{
				// Lookup order: whole-host http, whole-host https, exact http host+path, exact
				// https host+path. If the host has no port, the same four run again with
				// default_port appended, and the bare path comes last. The chain is else-if, so
				// the first key that exists decides even when getRedirect returns null because all
				// its targets are down. Only the bare-path lookup below can still supply a target
				// then.
				System.String redirect = null;
                if (redirects.containsKey("*http://" + host))
				{
                    redirect = withPath(redirects.getRedirect("*http://" + host), path);
				}
				else if (redirects.containsKey("*https://" + host))
				{
					redirect = withPath(redirects.getRedirect("*https://" + host), path);
				}
				else if (redirects.containsKey("http://" + host + path))
				{
					redirect = redirects.getRedirect("http://" + host + path);
				}
				else if (redirects.containsKey("https://" + host + path))
				{
					redirect = redirects.getRedirect("https://" + host + path);
				}
				else if (host.IndexOf(":") == - 1)
				{
					// assume no port specified in host (get header) and use default port
					host = host + ":" + getString("default_port");
                    if (redirects.containsKey("*http://" + host))
					{
                        redirect = withPath(redirects.getRedirect("*http://" + host), path);
					}
					else if (redirects.containsKey("*https://" + host))
					{
						redirect = withPath(redirects.getRedirect("*https://" + host), path);
					}
					else if (redirects.containsKey("http://" + host + path))
					{
						redirect = redirects.getRedirect("http://" + host + path);
					}
					else if (redirects.containsKey("https://" + host + path))
					{
						redirect = redirects.getRedirect("https://" + host + path);
					}
				}
				// A bare-path key such as '/old' applies to every host whenever nothing above
				// produced a target.
				if (redirect == null && redirects.containsKey(path))
				{
					redirect = redirects.getRedirect(path);
				}

                if (redirect == null)
                {
                    // no redirect found so send 404
                    byte[] buff = StringTools.ToByteArray(WebServer.getHTMLByCode(404));
                    // This 404 also covers keys that matched but had every target down, because
                    // redirect is then still null.
                    socketOut.Write(buff, 0, buff.Length);
                }
                else
                {
                    // we found a redirect and will send it back
                    byte[] buff = StringTools.ToByteArray("HTTP/1.1 302 Object Moved" 
                                            + "\r\nLocation: " 
                                            + redirect 
                                            + "\r\nConnection: close\r\n\r\n" 
                                            + "This Page has been <A HREF='" 
                                            + redirect + "'>moved</A>\n");
                    // The 302 names the target both in Location and as an HTML link, and declares
                    // Connection: close to match the close in finally.
                    socketOut.Write(buff, 0, buff.Length);
                }
			}
			catch (System.Exception e)
			{
				error("Unable to handle request", e);
				// Any exception during lookup or writing is logged and answered with a 400 page.
				print400Error(socketOut);
			}
			finally
			{
				// The stream is flushed and closed on every path, so each connection carries one
				// response.
				socketOut.Flush();
				socketOut.Close();
			}
		}
		
		/// <summary>
		/// The whole-host target with the request path added, or null when no target is up.
		/// </summary>
		private static System.String withPath(System.String redirect, System.String path)
		{
			return redirect == null ? null : redirect + path;
		}

		private void  print400Error(System.IO.Stream socketOut)
		{
			// I/O, argument and disposed-stream errors are swallowed, since the stream may already
			// be broken when this runs.
			try
			{
                byte[] buff = StringTools.ToByteArray(WebServer.getHTMLByCode(400));
				socketOut.Write(buff, 0, buff.Length);
			}
			catch (System.IO.IOException)
			{
			}
			catch (System.ArgumentException)
			{
			}
			catch (System.ObjectDisposedException)
			{
			}
		}

		public virtual bool isRedirected(System.String path, System.String host)
		{
			// Runs the same key checks in the same order as handleRequest but tests only that a
			// key exists. So it returns true even when every target for that key is currently
			// down.
			bool found = false;
			
			// top host/domain level redirect - e.g. google.com *
            if (redirects.containsKey("*http://" + host))
			{
				found = true;
			}
			// top host/domain level secure redirect - e.g. google.com *
            else if (redirects.containsKey("*https://" + host))
			{
				found = true;
			}
			// e.g. google.com/some/path
			else if (redirects.containsKey("http://" + host + path))
			{
				found = true;
			}
			// e.g. google.com/some/path
			else if (redirects.containsKey("https://" + host + path))
			{
				found = true;
			}
			else if (host.IndexOf(":") == - 1)
			{
				// assume no port specified in host (get header) and use default port
				host = host + ":" + getString("default_port");
                if (redirects.containsKey("*http://" + host))
				{
					found = true;
				}
                else if (redirects.containsKey("*https://" + host))
                {
                    found = true;
                }
				else if (redirects.containsKey("http://" + host + path))
				{
					found = true;
				}
				else if (redirects.containsKey("https://" + host + path))
				{
					found = true;
				}
			}
			if (!found && redirects.containsKey(path))
			{
				found = true;
			}
			
			return found;
		}
		
		public virtual void  Run()
		{
			try
			{
				// The first probe round waits initial_wait_time, and each later round waits
				// check_interval after checkAll. A value of -1 makes Wait block until stop pulses.
				lock (syncObject)
				{
					// Waits on syncObject, so the pulse in stop() ends the wait.
					if (!stopRunning)
						System.Threading.Monitor.Wait(syncObject, getInteger("initial_wait_time"));
				}
				while (!stopRunning)
				{
					// check_hosts is read on every round, so turning it off stops probing without
					// ending the thread.
					if (getBoolean("check_hosts"))
					{
						redirects.checkAll();
					}
					try
					{
                        lock (syncObject)
                        {
                            if (!stopRunning)
                                System.Threading.Monitor.Wait(syncObject, getInteger("check_interval"));
                        }
					}
					catch (System.ArgumentException)
					{
						//ignore
					}
				}
			}
			catch (System.ArgumentException e)
			{
				error("Exception in run()", e);
			}
		}
		
		/// <summary> This class handles a hash of hosts to desired redirect urls.
		/// It ensures that a destination host it reachable before deliverying
		/// the http://forwarding url
		/// 
		/// </summary>
		internal class RedirectHash
		{
			/// <summary>
			/// Gives the nested table access to the agent's settings and its error logging.
			/// </summary>
			private HTTPRedirectAgent enclosingInstance;

			private void  InitBlock(HTTPRedirectAgent enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public HTTPRedirectAgent Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}

			/// <summary>
			/// Maps a key to one target string, or to an ArrayList once the key has two or more
			/// targets.
			/// </summary>
			public Hashtable hash;
			/// <summary>
			/// Maps host:port to 'UP' or 'DOWN'. check writes it and isUp reads it, and hosts never
			/// probed have no entry.
			/// </summary>
			public Hashtable status;
			
			public RedirectHash(HTTPRedirectAgent enclosingInstance)
			{
				InitBlock(enclosingInstance);
				hash = Hashtable.Synchronized(new Hashtable());
				status = Hashtable.Synchronized(new Hashtable());
			}
			
			public virtual void  checkAll()
			{
				if (enclosingInstance.getBoolean("check_hosts"))
				{
					try
					{
						// If the table changes under the enumerator, the exception is logged and
						// that round ends.
						System.Collections.IEnumerator keys = hash.Keys.GetEnumerator();
						while (keys.MoveNext())
						{
							object redirect = hash[keys.Current];
                            if ( redirect is System.Collections.ArrayList )
                            {
                                System.Collections.ArrayList redirects;
                                // Copied under the lock that getRedirect holds while it rotates the list.
                                lock (redirect)
                                {
                                    redirects = new System.Collections.ArrayList((System.Collections.ArrayList)redirect);
                                }
								for (int i = 0; i < redirects.Count; i++)
								{
									check((System.String) redirects[i]);
								}
                            }
                            else
                            {
                                check((System.String)redirect);
                            }
                        }
					}
					catch (System.Exception e)
					{
						enclosingInstance.error("Problem pinging redirects:", e);
					}
				}
			}
			
			public virtual void  check(System.String redirect)
			{
				if (enclosingInstance.getBoolean("check_hosts"))
				{
					try
					{
						int index = redirect.IndexOf("://");
						if (index != - 1)
						{
							redirect = redirect.Substring(index + 3);
							index = redirect.IndexOf("/");
							if (index != - 1)
							{
								redirect = redirect.Substring(0, (index) - (0));
							}
							index = redirect.IndexOf(":");
							int port = 80;
							if (index != - 1)
							{
								port = System.Int32.Parse(redirect.Substring(index + 1));
								redirect = redirect.Substring(0, (index) - (0));
							}
							
							TcpClient testSocket = null;
							try
							{
								// A completed TCP connect marks the host UP, and a SocketException
								// marks it DOWN. The connect runs on the calling thread.
								testSocket = new TcpClient(redirect, port);
								status[redirect + ":" + port] = "UP";
							}
							catch (System.Net.Sockets.SocketException)
							{
								status[redirect + ":" + port] = "DOWN";
							}
							try
							{
								testSocket.Close();
							}
							catch (System.Exception)
							{
							}
						}
					}
					catch (System.Exception e)
					{
						enclosingInstance.error("Exception while pinging redirect host", e);
					}
				}
			}
			
			public virtual bool isUp(System.String redirect)
			{
				bool retVal = false;
				try
				{
					// Whole-host keys starting with '*', and targets without '://', count as up.
					// Otherwise the host:port is parsed as in check. A target never probed has no
					// status entry, so the Equals call throws, the catch logs it and false is
					// returned.
					if (!redirect.StartsWith("*"))
					{
						int index = redirect.IndexOf("://");
						if (index != - 1)
						{
							redirect = redirect.Substring(index + 3);
							index = redirect.IndexOf("/");
							if (index != - 1)
							{
								redirect = redirect.Substring(0, (index) - (0));
							}
							index = redirect.IndexOf(":");
							int port = 80;
							if (index != - 1)
							{
								port = System.Int32.Parse(redirect.Substring(index + 1));
								redirect = redirect.Substring(0, (index) - (0));
							}
							if (status[redirect + ":" + port].Equals("UP"))
							{
								retVal = true;
							}
						}
						else
						{
							retVal = true;
						}
					}
					else
					{
						retVal = true;
					}
				}
				catch (System.Exception e)
				{
					enclosingInstance.error("Exception setting isUp()", e);
				}
				return retVal;
			}
			
			public virtual void  put(System.Object key, System.Object obj)
			{
                // Locks the same object as getRedirect, so a list is not converted or extended
                // while a lookup rotates it.
                lock (this)
                {
                    if (hash.ContainsKey(key))
                    {
                        // check to see whether we have an ArrayList or a String
                        object value = hash[key];
                        if (value is System.String)
                        {
                            // if String, create ArrayList 
                            System.Collections.ArrayList al = new System.Collections.ArrayList(10);
                            al.Add(value);
                            // now add the 2nd object as an ArrayList and overwrite hash
                            al.Add(obj);
                            check((System.String)obj);
							
							hash[key] = al;
                        }
                        else
                        {
                            // else it's an ArrayList 
                            check((System.String)obj);
                            ((System.Collections.ArrayList)value).Add(obj);
                        }
                    }
                    else
                    {
                        check((System.String)obj);
                        // no key found, so just add it as the single redirect
                        hash[key] = obj;
                    }
                }
			}
			
			public virtual System.String getRedirect(System.Object key)
			{
                // The inner lock on the list is the same one checkAll takes while copying it.
                lock (this)
                {
                    System.String retVal = null;
                    object redirect;

                    retVal = null;
                    redirect = hash[key];

                    if (redirect != null)
                    {
                        if (redirect is System.Collections.ArrayList)
                        {
                            System.Collections.ArrayList redirects = (System.Collections.ArrayList)redirect;

                            // synchronize on 'redirects' object
                            lock (redirect)
                            {
                                // Round robin: each pass moves the front target to the back and
                                // tries it, for at most Count passes. Example: with [x, y, z] and
                                // only y up, x fails and y is returned, leaving [z, x, y]. The
                                // next call tries z, then x, then returns y again. With every
                                // target down the result is null. With check_hosts off, the front
                                // target is returned after one rotation.
                                for (int i = 0; i < redirects.Count; i++)
                                {
                                    // get the first item in list
                                    retVal = (string)redirects[0];
                                    // remove it
                                    redirects.RemoveAt(0);
                                    // put it into the end
                                    redirects.Add(retVal);

                                    // if check_hosts is true, see if it is up
                                    if (Enclosing_Instance.getBoolean("check_hosts"))
                                    {
                                        // if redirect is up, then return it
                                        if (isUp(retVal))
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            retVal = null;
                                        }
                                    }
                                    else
                                    {
                                        // no checking hosts, so just break
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A single target is returned as is, or null when check_hosts is on
                            // and it is not up.
                            retVal = (System.String)redirect;
                            // if check_host is true and the retVal is NOT up, set to null
                            if (Enclosing_Instance.getBoolean("check_hosts"))
                            {
                                if (!isUp(retVal))
                                {
                                    retVal = null;
                                }
                            }
                        }
                    }
                    return retVal;
                }
			}
			
			public virtual int size()
			{
				return hash.Count;
			}
			
			public virtual bool containsKey(System.Object key)
			{
				return hash.ContainsKey(key);
			}
			
			public override System.String ToString()
			{
				// Builds the listing logged after loading: each key in brackets, followed by its
				// targets and their current isUp result.
				StringBuilder sb = new StringBuilder();
				
				System.Collections.IEnumerator keys = hash.Keys.GetEnumerator();
				while (keys.MoveNext())
				{
					System.String key = (System.String) keys.Current;
					System.Object value_Renamed = hash[key];
					sb.Append("[" + key + "]\n");
					if (value_Renamed is System.Collections.ArrayList)
					{
						for (int i = 0; i < ((System.Collections.ArrayList) value_Renamed).Count; i++)
						{
							sb.Append("     => " + ((System.Collections.ArrayList) value_Renamed)[i] + "   is up (" + isUp((string)((System.Collections.ArrayList) value_Renamed)[i]) + ")\n");
						}
					}
					else
					{
						sb.Append("     => " + value_Renamed + "   is up (" + isUp((string)value_Renamed) + ")\n");
					}
				}
				
				return sb.ToString();
			}
		}
	}
}
