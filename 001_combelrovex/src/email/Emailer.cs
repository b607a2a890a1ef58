/*
 * Runs a background thread that batches queued messages and delivers them over SMTP port 25 to one
 * host. send appends to a list guarded by vectorSync and pulses the thread. Run waits two seconds,
 * connects and sends HELO, then copies and empties the queue under the lock. It sends each message
 * with a reset after each one. When the session breaks, the failing message and everything after
 * it are queued again through send, and the thread then waits on vectorSync until the queue is
 * non-empty.
 */
namespace com.belrovex.email
{
	using com.belrovex.util;
	using System.Threading;
	public class Emailer:ThreadClass
	{
		private System.Collections.ArrayList messages;
		private string smtpHost;
		private System.Object vectorSync;
		private bool stopRunning;
		
		// message queue, sync object, etc.
		
		public Emailer(string smtphost,int waitTime)
		{
			vectorSync = new System.Object();
			smtpHost = smtphost;
			messages = new System.Collections.ArrayList();
			this.Name = "Emailer";
			
			// The thread starts here, so every field Run uses is assigned above.
			this.Start();
		}
		
		public virtual void  send(IMessage m)
		{
			// Above 500 queued, the oldest entry is dropped before adding: 501 queued become 500
			// and then 501 again.
			if (messages.Count > 500)
			{
				lock (vectorSync)
				{
					if (messages.Count > 500)
					{
						messages.RemoveAt(0);
					}
				}
			}
			
			lock (vectorSync)
			{
				messages.Add(m);
				// Wakes Run if it is blocked in Monitor.Wait on the same object.
				Monitor.PulseAll(vectorSync);
			}
		}

		public override void  Run()
		{
			while (!this.stopRunning)
			{
				try
				{
					if (messages.Count > 0)
					{
						// 10,000,000 ticks is one second, so this waits two seconds to let more
						// messages gather before connecting.
						Thread.Sleep(new System.TimeSpan(10000000 * 2));
						
						lock (vectorSync)
						{
							if (messages.Count == 1)
							{
								print("There are at least 1 message that needs to be sent.");
							}
							else
							{
								print("There are at least "+messages.Count+" messages that need to be sent.");
							}
						}
						
						// setup server communication...
						
						System.Net.Sockets.TcpClient socket = null;
						
						try
						{
							socket = new System.Net.Sockets.TcpClient(smtpHost, 25);
							socket.ReceiveTimeout = 5000;
						}
						catch (System.Exception ee)
						{
							print("Exception caught while opening mail socket: "+ee);
							socket = null;
						}
						
						if (socket != null)
						{
							ESMTPSender sender = new ESMTPSender(socket);
							
							if (!sender.sendHelo())
							{
								print("cannot communicate with server.");
								socket.Close();
							}
							else
							{
								bool communicating = true;
								int msgCount = 0;
								
								// backup the messages 
								
								System.Collections.ArrayList backup = new System.Collections.ArrayList();
								// Taking and emptying the queue under one lock means messages sent
								// during delivery go to the next batch, not this loop.
								lock (vectorSync)
								{
									System.Collections.IEnumerator e = messages.GetEnumerator();
									while (e.MoveNext())
									{
										backup.Add(e.Current);
									}
									
									// clear the message container
									
									messages.RemoveRange(0, messages.Count);										
								}
								
								System.Collections.IEnumerator en = backup.GetEnumerator();
								while (en.MoveNext())
								{
									communicating = true;
									
									// send mail
									IMessage m = (IMessage) en.Current;
									
									msgCount++;
									
									// first make sure we have headers to send...
									
									try
									{
										// A message lacking a From or To value is skipped and not
										// requeued, though it still counts toward msgCount.
										if (m.getHeaderInfo("From").Equals("") || m.getHeaderInfo("To").Equals(""))
										{
											print("No headers found in message: "+m);
										}
										else if (!sender.sendMessage(m))
										{
											print("error sending message.");
											communicating = false;
										}
										else
										{
											print("Message number: "+msgCount+", successfully sent");
											if (!sender.sendRset())
											{
												print("error reseting smtp state.");
												communicating = false;
											}
										}
									}
									catch (ESMTPException ee)
									{
										// A refused sender or recipient drops only this message; the
										// transaction is reset for the next one.
										print("Message number: "+msgCount+" refused: "+ee);
										if (!sender.sendRset())
										{
											print("error reseting smtp state.");
											communicating = false;
										}
									}
									
									if (!communicating)
									{
                                        // We had a problem, we lost communications with the SMTP 
                                        // host, we'll have to resend the messages when we get a chance...
                                        print("Lost contact with SMTP host, will resend messages later.");
										// Requeuing goes through send, so the 500-entry cap
										// applies. This drains the enumerator, which ends the
										// outer loop.
										send(m);									// resend the message that got disconnected
										while (en.MoveNext()) send((IMessage) en.Current);		// sned any remaining messages
									}
								}
								
								if (communicating)
								{
									print("All messages sent.");
									
									// end of session
									sender.disconnect();
								}
								else
								{
									print("Storing messages in queue to send later.");
								}
								
								try
								{
									socket.Close();
								}
								catch (System.Exception ee)
								{
									print("exception caught releasing mail socket: "+ee);
								}
								print("Disconnected from SMTP host");
							}
						}
						else
						{
							print("cannot connect to smtp host: "+smtpHost);
						}
					}
				}
				catch (System.Exception e)
				{
					print("Exception caught in polling loop: "+e);
				}
				
				// Wait for at least one message to send
				
				try
				{
					lock (vectorSync)
					{
						// The thread waits only when the queue is found empty under the lock, so a
						// send that arrived during delivery starts the next pass at once.
						if (messages.Count == 0)
							Monitor.Wait(vectorSync);
					}
				}
				catch (System.Exception exn)
				{
					print("exception caught while waiting: "+exn);
				}
			}
			
			lock (vectorSync)
			{
				Monitor.PulseAll(vectorSync);
			}
		}
		
		public virtual void  print(string s)
		{
			System.Console.Out.WriteLine("Emailer: "+s);
		}
	}
}
