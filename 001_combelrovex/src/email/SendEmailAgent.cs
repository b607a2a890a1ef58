using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading;
using com.belrovex.nk;
using com.belrovex.util;
using com.belrovex.props;

namespace com.belrovex.email {
	/// <summary>
	/// Queues messages handed to sendEmailMessage and sends them in batches from a worker thread;
	/// vectorSync guards batch copying and is the monitor the worker waits on.
	/// </summary>
	public class SendEmailAgent : ServiceAgent, SendEmailInterface, IThreadRunnable {
		protected internal ThreadClass emailerThread;
		protected internal ArrayList messageQueue;
		protected internal Object vectorSync;
		protected internal bool isRunning=false;
		
		public override void initProps()
		{
			setDefault("service_name", "send_email");
			setDefault("max_queue_size", "100");
			setDefault("smtp_sleep_ms", "5000");
			setDefault("smtp_host", "localhost");
			setDefault("smtp_port", "25");
			setDefault("smtp_timeout_ms", "30000");
			setDefault("auth_username", "none");
			setDefault("auth_password", "none");
		}
		
		public override void start()
		{
			isRunning=true;
			// Must exist before the worker thread starts, since Run locks it.
			vectorSync=new Object();
			
			messageQueue=ArrayList.Synchronized(new ArrayList(10));
			emailerThread=new ThreadClass(new ThreadStart(this.Run));
			emailerThread.Start();
			
			register();
			String host=getString("smtp_host");
			int port=getInteger("smtp_port");
			int sleep=getInteger("smtp_sleep_ms");
			println("Sending to "+host+":"+port+" every "+sleep+ "ms");
		}
		
		public override void stop()
		{
			unregister();
			isRunning=false;
			messageQueue=null;
			emailerThread=null;
			lock (vectorSync)
			{
				// Wakes Run if it is waiting, so it sees isRunning false and ends.
				Monitor.PulseAll(vectorSync);
			}
		} //end method
		
		/// <summary>SendEmail interface implementation</summary>
		public  virtual void  sendEmailMessage(IMessage m)
		{
			int maxQueueSize=getInteger("max_queue_size");
			
			// Drops the oldest message once more than max_queue_size are queued; the count is
			// checked again under the lock before removing.
			if (messageQueue.Count > maxQueueSize)
			{
				lock (vectorSync)
				{
					if (messageQueue.Count > maxQueueSize)
					{
						messageQueue.RemoveAt(0);
					}
				}
			}
			
			lock (vectorSync)
			{
				// Added under the lock, so the worker's copy-and-clear of the queue cannot
				// drop it.
				messageQueue.Add(m);
				// Wakes Run if it is waiting for an empty queue to fill.
				Monitor.PulseAll(vectorSync);
			}
		}
		
		/// <summary>ThreadRunnable Interface</summary>
		public  virtual void  Run()
		{
			while (isRunning)
			{
				TcpClient s=null;
				try
				{
					if (messageQueue.Count > 0)
					{
						// this is the SMTP_SLEEP time per queue or the broken
						// connection retry time
						
						int sleep=getInteger("smtp_sleep_ms");
						// TimeSpan counts 100 ns ticks, 10000 per millisecond, so the default 5000
						// ms gives 50,000,000 ticks, five seconds. This pause is also the retry
						// delay, because messages still queued after a failed connect skip the
						// wait below.
						Thread.Sleep( new TimeSpan( (System.Int64) 10000 * sleep));
						
						lock (vectorSync)
						{
							int msgsPending=messageQueue.Count;
							if (msgsPending > 0)
							{
								println("Preparing to send "+msgsPending+" messages...");
							}
						}
						
						// send the email
						String host=getString("smtp_host");
						int port=getInteger("smtp_port");
						int timeout=getInteger("smtp_timeout_ms");
						
						try
						{
							println("Connecting to "+host+":"+port);
							s=new TcpClient(host, port);
							// ReceiveTimeout is in milliseconds; the default 30000 is thirty
							// seconds.
							s.ReceiveTimeout = timeout;
						}
						catch (System.Exception e)
						{
							error("Cannot connect to "+host+":"+port, e);
							s=null;
						}
						
						if (s != null)
						{
							ESMTPSender hsh=new ESMTPSender(s);
							if (!hsh.sendEhlo())
							{
								error("Cannot send HELO");
							}
							else
							{
								// We are now connected to the outgoing mail server.
								// Authenticate if needed.
								String auth_username=getTrimmedString("auth_username");
								String auth_password=getTrimmedString("auth_password");
								// Login is sent only with a non-empty username and a password
								// other than "none", so the defaults send no AUTH LOGIN. A failed
								// login is logged and sending goes on.
								if (auth_username.Length > 0 && !auth_password.Equals("none"))
								{
									Boolean b=hsh.sendAuthLogin(auth_username, auth_password);
									if ( b == false)
									{
										error("Cannot authenticate with the "+auth_username+" account via AUTH LOGIN");
									}
								}
								
								ArrayList alist=ArrayList.Synchronized(new ArrayList(10));
								// Copy and clear under the lock so messages queued while this
								// batch is sent wait for the next pass.
								lock (vectorSync)
								{
									// make a copy of the existing queue and clear it
									IEnumerator enumer=messageQueue.GetEnumerator();
									while (enumer.MoveNext())
										alist.Add(enumer.Current);
									messageQueue.Clear();
								}
								
								// Now iterate through all the messages
								Boolean success=true;
								int messageCount=0;
								IEnumerator iter=alist.GetEnumerator();
									while (iter.MoveNext())
								{
									IMessage msg=(IMessage) iter.Current;
									String to=msg.getHeaderInfo("to");
									String from=msg.getHeaderInfo("from");
									success=true;
									messageCount++;
									
									// A message missing To or From is logged and skipped; it is
									// not requeued.
									if (to.Length == 0)
									{
										error("Message "+messageCount+" is missing \"To\" field.\n"+msg);
										success=false;
									}
									else if (from.Length == 0)
									{
										error("Message "+messageCount+" is missing \"From\" field.\n"+msg);
										success=false;
									}
									else
									{
										try
										{
											if (!hsh.sendMessage(msg))
											{
												error("Message "+messageCount+" could not be sent.\n"+msg);
												success=false;
											}
											else
											{
												println("Message "+messageCount+" sent ("+from+" -> "+to+")");
												if (!hsh.sendRset())
												{
													error("Could not reset SMTP state");
													// Thrown so the catch below drops this session and
													// reconnects before the next message.
													throw (new ESMTPException(17, "Could not reset state"));
												}
											}
										}
										catch (ESMTPException ex)
										{
											// An ESMTPException of type 11 (TO) or 7 (FROM) counts as handled, so
											// the message is dropped rather than requeued.
											if (ex.Type == 11)
											{
												success=true;
												error("Message "+messageCount+" could not be sent because the recipient email address is invalid");
											}
											if (ex.Type == 7)
											{
												success=true;
												error("Message "+messageCount+" could not be sent because the sender email address is invalid");
											}
											// After any ESMTPException the session is closed and a
											// new connection, EHLO and login are tried for the
											// remaining messages.
											hsh.disconnect();
											
											// attempt to connect again
											try
											{
												println("Reconnecting to "+host+":"+port);
												s=new TcpClient(host, port);
												s.ReceiveTimeout = timeout;
											}
											catch (System.Exception e)
											{
												error("Cannot connect to "+host+":"+port, e);
												s=null;
											}
											
											if (s != null)
											{
												hsh=new ESMTPSender(s);
												if (!hsh.sendEhlo())
												{
													error("Cannot send HELO");
												}
												else // We are now connected to the outgoing mail server
													// we need to authenticate if needed.
													if (auth_username.Length > 0 && !auth_password.Equals("none"))
												{
													Boolean b=hsh.sendAuthLogin(auth_username, auth_password);
													if ( b == false)
													{
														error("Cannot authenticate with the "+auth_username+" account via AUTH LOGIN");
													}
												}
											}
											else
											{
												// No new session: the rest of the batch goes back to the queue
												// instead of to the closed one.
												while (iter.MoveNext())
													sendEmailMessage((IMessage) iter.Current);
											}
										} //end catch
										
										// The failed message and every one not yet tried go back
										// through sendEmailMessage, so the queue cap applies and
										// the worker is woken.
										if (!success)
										{
											// connection broken -- return the messages to queue
											error("Broken contact with "+host+":"+port);
											sendEmailMessage(msg);
											while (iter.MoveNext())
												sendEmailMessage((IMessage) iter.Current);
										}
									} //end else
								} //end for
								
								// disconnect from the server
								if (success)
								{
									hsh.disconnect();
								} //end if
								else
								{
									warning("Failed messages were returned to send queue");
								}
								
								try
								{
									if (s != null)
										s.Close();
									// Cleared so the close after the outer try does not close it
									// again.
									s=null;
								}
								catch (System.Exception e)
								{
									error("Releasing SMTP socket", e);
								}
								
								println("Disconnected from "+host+":"+port);
							}
						} //end if
						else
						{
							error("Cannot connect to "+host+":"+port);
						}
					} //end if
				}
				catch (System.Exception e)
				{
					error("Exception caught in polling loop", e);
				}
				
				// Closes a socket left open when an exception ended the pass early.
				if (s != null)
				{
					try
					{
						s.Close();
					}
					catch (System.Exception)
					{
					}
				}
				
				try
				{
					lock (vectorSync)
					{
						// Waits only when nothing is queued; requeued messages send the loop
						// straight to the next sleep and retry.
						if (messageQueue.Count == 0)
						{
							Monitor.Wait(vectorSync);
						}
					}
				}
				catch (System.Exception e)
				{
					error("Exception caught in synch block", e);
				}
			} //end while
			 
			// Wakes any other thread waiting on vectorSync once the loop ends.
			lock (vectorSync)
			{
				Monitor.PulseAll(vectorSync);
			}
		} //end Run
	}
}
