/*
 * Runs the receiving side of an SMTP conversation on its own thread. Run sends a 220 greeting,
 * reads one line at a time, looks up the first word in commandHash and writes back whatever reply
 * string the registered ICommandParser returns. The class registers itself for the nine basic
 * commands and walks a session through HELO/EHLO, MAIL, one or more RCPT and DATA. It tracks
 * progress in seenHelo, seenMail and seenRcpt and in the envelope fields reversePath, forwardPaths
 * and data, which resetState clears after each delivered message or RSET. DATA collects the body,
 * prepareMessage adds a Received header, and then the routeMessage and deliverMessage hooks run;
 * both are empty here, so a subclass can supply delivery. Assigning Socket builds the reader and
 * writer and starts the thread; a 221 or 421 reply or end of input ends the loop, and close
 * releases the streams under a lock shared with write.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Collections;
using com.belrovex.util;
using com.belrovex.props;
using Tokenizer = com.belrovex.util.StringTools.Tokenizer;
namespace com.belrovex.email
{
	/// <summary> Sample class used to recieve SMTP messages
	/// 
	/// </summary>
	/// <seealso cref="com.belrovex.chat.Connection">
	/// </seealso>
	/// 
	public class ESMTPReceiver:ThreadClass, ICommandParser
	{
		/// <summary>
		/// Takes this instance's tag for printed lines from the shared static counter, advancing it
		/// on every call.
		/// </summary>
		private void  InitBlock()
		{
			myId = id++;
		}
		virtual public Socket Socket
		{
			
			set
			{
				// If a previous connection's thread is still running, its streams and socket are
				// closed and the thread interrupted before the new socket replaces them.
				if (IsAlive)
				{
					close();
					Interrupt();
				}
				socket = value;
				try
				{
					// Reader and writer each wrap their own NetworkStream created with ownsSocket
					// true, so closing either stream also closes the socket; AutoFlush sends each
					// reply as soon as write issues it.
					in_Renamed = new StreamReader(new BufferedStream(new NetworkStream(value, true)));
					StreamWriter placeholder = new StreamWriter(new BufferedStream(new NetworkStream(value, true)));
					placeholder.AutoFlush = true;
					out_Renamed = placeholder;
				}
				catch (IOException e)
				{
					errorPrint("unable to initialize streams: " + e);
				}
				// Set even when creating the streams threw, so read and write then use whatever
				// reader and writer the fields still hold.
				isConnected = true;
				
                // Kept for the Received header that prepareMessage builds.
                sendingHost = ((System.Net.IPEndPoint)value.RemoteEndPoint).Address;
				
				Priority = System.Threading.ThreadPriority.BelowNormal;
				// Start runs Run on the new thread, and Run writes the greeting first, so
				// Greeting, Debug and addCommandParser calls meant for this session belong before
				// Socket is assigned.
				Start();
			}
			
		}
		virtual public System.String Greeting
		{
			set
			{
                // Prefixed with the host name captured by the constructor, so for host mx the
                // first line reads '220 mx ESMTP Generic Receiver 1.0'.
                greeting = localHostName + " " + value;
			}
			
		}
		virtual public bool Debug
		{
			set
			{
                this.debug = value;
			}
			
		}
		/// <summary>
		/// Per-instance number drawn from id, used only to tag lines printed by errorPrint and
		/// debugPrint.
		/// </summary>
		private int myId;

        public const string kCRLF = "\r\n";
		
		public StreamReader in_Renamed;
		
		public StreamWriter out_Renamed;
		
		/// <summary>
		/// Commands this class answers itself; initCommands registers each under its upper-case
		/// name, matching the upper-cased first word that Run looks up.
		/// </summary>
		public static System.String[] kBasicCommands = new System.String[]{"DATA", "EHLO", "HELO", "MAIL", "NOOP", "QUIT", "RCPT", "RSET", "VRFY"};
		
		public const System.String kDefaultGreeting = "ESMTP Generic Receiver 1.0";
		
		public const System.String kCommandUnrecognized = "500 Syntax error, command unrecognized";
		
		public const System.String kSyntaxError = "501 Syntax error in parameters or arguments";

        /// <summary>Socket used to communicate with the outside world</summary>
        protected internal System.Net.Sockets.Socket socket;

		/// <summary>
		/// Maps an upper-case command word to the ICommandParser that answers it; Run does a direct
		/// lookup, so any word not present gets the 500 reply.
		/// </summary>
		protected internal System.Collections.Hashtable commandHash;
		
		/// <summary>
		/// Upper-case names listed after the greeting line of the EHLO reply, in the order they
		/// were added.
		/// </summary>
		protected internal System.Collections.ArrayList extendedCommands;
		
		protected internal System.String greeting;
		
		protected internal bool seenHelo;
		
		protected internal bool seenMail;
		
		protected internal bool seenRcpt;
		
		/// <summary>
		/// Set by HELO and EHLO when the announced domain equals this machine's own host name,
		/// compared in lower case.
		/// </summary>
		protected internal bool honestPeer;
		/// <summary>
		/// Moves from kRset to kMail on MAIL and to kRcpt on RCPT; resetState returns it to kRset.
		/// The command checks here use the seen flags, not this value.
		/// </summary>
		protected internal int state;
		
		protected internal const int kMail = 2;
		protected internal const int kRcpt = 3;
		protected internal const int kRset = 5;
		
		/// <summary>
		/// Static, so shared by every receiver and overwritten by each constructor whose lookup
		/// succeeds; the static fixReversePath and fixForwardPath read it directly.
		/// </summary>
		protected internal static System.String localHostName;
		protected internal static System.Net.IPAddress localHost;
		
		/// <summary>
		/// Peer address from the socket; it stays null for an instance never given a socket, and
		/// prepareMessage then prints UNKNOWN HOST.
		/// </summary>
		protected internal System.Net.IPAddress sendingHost;
		
		/// <summary>
		/// Envelope of the current message: sender, body text and recipient list. All three are
		/// null between messages.
		/// </summary>
		protected internal System.String reversePath;
		protected internal System.String data;
		protected internal System.Collections.ArrayList forwardPaths;
		
		private static int id = 0;
		/// <summary>
		/// Gates read and write; it is false until a socket is assigned and false again after
		/// close.
		/// </summary>
		private bool isConnected;
		protected internal bool debug;
		/// <summary> constructor: initializes variables and the communication sockets and streams.</summary>
		public ESMTPReceiver()
		{
			InitBlock();
			seenHelo = false;
			seenMail = false;
			seenRcpt = false;
			honestPeer = false;
			state = kRset;
			debug = false;
			
			try
			{
				// If the lookup throws, neither static is written, so they keep whatever an
				// earlier instance stored.
				localHost = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName()).AddressList[0];
				localHostName = System.Net.Dns.GetHostName();
			}
			catch (System.Exception err)
			{
				errorPrint("unable to determine local hostname: " + err);
			}
			sendingHost = null;
			
			// Goes through the Greeting setter, so it must follow the host name lookup above.
			Greeting = kDefaultGreeting;
			
			initCommands();
			
			// Until a socket is assigned, both streams sit on Stream.Null: reading reports end of
			// stream and writing discards. read and write also skip them while isConnected is
			// false.
			in_Renamed = new StreamReader(new ESMTPReceiver.FakeReader(this).BaseStream, System.Text.Encoding.UTF7);
			out_Renamed = new StreamWriter(new ESMTPReceiver.FakeWriter(this).BaseStream);
		}
		
		/// <summary> constructor: initializes variables and the communication sockets and streams.</summary>
		public ESMTPReceiver(Socket socket):this()
		{
			// Together with the id++ for Name, this advances the shared counter again. Starting
			// from id 0, this() leaves myId 0 and id 1; then myId becomes 1, the thread is named
			// 'ESMTPReceiver 2', and id is left at 3.
			InitBlock();
			Name = "ESMTPReceiver " + id++;
			
			// Assigning through the property sets up the streams and starts the thread.
			Socket = socket;
		}
		/// <summary>
		/// Registers this instance for every basic command without adding them to extendedCommands,
		/// so EHLO lists only names added later through addCommandParser with addExtended true.
		/// </summary>
		protected internal virtual void  initCommands()
		{
			commandHash = new System.Collections.Hashtable();
			extendedCommands = new ArrayList();
			for (int command = 0; command < kBasicCommands.Length; command++)
			{
				Props.PutElement(commandHash, kBasicCommands[command].ToUpper(), this);
			}
		}
		/// <summary>
		/// Registers parser under the upper-cased command so Run finds it whatever case the client
		/// sends. With addExtended true the name is also announced in EHLO; adding the same name
		/// twice this way lists it twice.
		/// </summary>
		public virtual void  addCommandParser(System.String command, ICommandParser parser, bool addExtended)
		{
			Props.PutElement(commandHash, command.ToUpper(), parser);
			if (addExtended)
			{
				extendedCommands.Add(command.ToUpper());
			}
		}
		public virtual void  addCommandParser(System.String command, ICommandParser parser)
		{
			addCommandParser(command, parser, true);
		}
		/// <summary>
		/// Dispatches on the lower-cased first word of the line to the matching parse method, and
		/// returns 500 for any other word. Most handlers get a tokenizer over the whole line and
		/// check its first token again. MAIL and RCPT get the raw text because they may tokenize it
		/// a second time for their fallback form.
		/// </summary>
		public virtual System.String parseCommand(System.String command)
		{
			System.String returnCommand = null;
			Tokenizer commandLine = new Tokenizer(command);
			
			int spaceIndex = command.IndexOf((System.Char) ' ');
			if (spaceIndex == - 1)
			{
				spaceIndex = command.Length;
			}
			// With no space the whole line is the command word, so 'QUIT' yields 'quit' and 'MAIL
			// FROM:<a@b>' yields 'mail'.
			returnCommand = command.Substring(0, (System.Math.Min(spaceIndex, command.Length)) - (0)).ToLower();
			returnCommand = returnCommand.ToLower();
			
			if (returnCommand.Equals("data"))
			{
				return parseData(commandLine);
			}
			else if (returnCommand.Equals("ehlo"))
			{
				return parseEhlo(commandLine);
			}
			else if (returnCommand.Equals("helo"))
			{
				return parseHelo(commandLine);
			}
			else if (returnCommand.Equals("mail"))
			{
				return parseMail(command);
			}
			else if (returnCommand.Equals("noop"))
			{
				return parseNoop(commandLine);
			}
			else if (returnCommand.Equals("quit"))
			{
				return parseQuit(commandLine);
			}
			else if (returnCommand.Equals("rcpt"))
			{
				return parseRcpt(command);
			}
			else if (returnCommand.Equals("rset"))
			{
				return parseRset(commandLine);
			}
			else if (returnCommand.Equals("vrfy"))
			{
				return parseVrfy(commandLine);
			}
			return kCommandUnrecognized;
		}
		
		/// <summary>
		/// Clears the envelope for the next transaction but leaves seenHelo set, so after RSET or a
		/// delivered message the client can send MAIL again without a new HELO.
		/// </summary>
		protected internal virtual void  resetState()
		{
			reversePath = null;
			data = null;
			forwardPaths = null;
			state = kRset;
			seenMail = false;
			seenRcpt = false;
		}
		
		/// <summary>
		/// Requires an earlier MAIL and RCPT, then reads the body inside this call, so Run waits
		/// here until the terminating line arrives.
		/// </summary>
		protected internal virtual System.String parseData(IEnumerator command)
		{
			System.String doIt = null;
			
			if (command.MoveNext())
			{
				doIt = ((System.String) command.Current).ToLower();
				if (!doIt.Equals("data"))
				{
					return kCommandUnrecognized;
				}
				if (!seenMail)
				{
					return "503 Need MAIL command";
				}
				if (!seenRcpt)
				{
					return "503 Need RCPT (Recipient)";
				}
				
				// Written directly rather than returned, because the final reply can only be
				// formed after the body has been read.
				write("354 Enter mail, end with \".\" on a line by itself");
				
				System.String nextLine;
				System.Text.StringBuilder body = new System.Text.StringBuilder();
				
				// Reads until a line that is exactly '.'; every other line is kept.
				for (nextLine = read(); nextLine != null && !nextLine.Equals("."); nextLine = read())
				{
					// RFC 821 13.2.2 and transparency stuff
					if (nextLine.StartsWith("."))
					{
						// Removes one leading dot, so a body line sent as '..' is stored as '.',
						// and '.x' as 'x'.
						nextLine = nextLine.Substring(1);
					}
					
					// Lines are rejoined with a bare \n, not CRLF; prepareMessage splits on that
					// same \n.
					body.Append(nextLine).Append("\n");
				}
				
				// Input ended mid-body, so the partial message is dropped and the connection
				// closed. The 421 reply makes Run stop its loop, but write no longer sends it
				// because close cleared isConnected.
				if (nextLine == null)
				{
					// Connection ended before the terminating "." line
					resetState();
					close();
					return "421 " + localHostName + " Service not available, closing transmission channel";
				}
				
				data = body.ToString();
			}
			else
			{
				return kCommandUnrecognized;
			}
			
			debugPrint("DATA RECEIVED: " + data);
			
			// Order matters: prepareMessage rewrites data with the Received header before the
			// routing and delivery hooks see it, and resetState runs only after both return.
			prepareMessage();
			
			routeMessage();
			deliverMessage();
			
			//Reset the state to what it should be
			resetState();
			
			return "250 Message accepted for delivery";
		}
		
		/// <summary>
		/// Accepts 'EHLO domain' once per session. A second HELO or EHLO gets 503, and a missing
		/// domain gets 501.
		/// </summary>
		protected internal virtual System.String parseEhlo(IEnumerator command)
		{
			System.String name = null;
			System.Net.IPAddress peer = null;
			if (command.MoveNext())
			{
				name = ((System.String) command.Current).ToLower();
				
				// Check first word
				if (!name.Equals("ehlo"))
				{
					return kCommandUnrecognized;
				}
				
				if (seenHelo)
				{
                    return "503 mail1.example Duplicate HELO/EHLO";
				}
				if (command.MoveNext())
				{
					name = ((System.String) command.Current).ToLower();
                    // Reads the peer address from socket, so this needs a connected socket; the
                    // address is shown in brackets in the reply.
                    peer = ((System.Net.IPEndPoint)socket.RemoteEndPoint).Address;
					debugPrint("REMOTEHOST: " + peer);
                    // Compares the announced domain with this machine's own host name, not with
                    // the peer's address.
                    if (System.Net.Dns.GetHostName().ToLower().Equals(name))
					{
						honestPeer = true;
					}
					else
					{
						honestPeer = false;
					}
				}
				else
				{
					return "501 ehlo requires domain address";
				}
			}
			else
			{
				return kCommandUnrecognized;
			}
			
			System.Text.StringBuilder reply;
			// Builds the multi-line reply: every line but the last starts '250-', the last '250 '.
			// With extended commands SIZE and AUTH it is '250-host Hello d [ip], pleased to meet
			// you', '250-SIZE', '250 AUTH' joined by CRLF; with none it is one '250 ' line. write
			// adds the final CRLF.
			reply = new System.Text.StringBuilder("250");
			
			// If we have no extended commands to list ... ooops!
			if (extendedCommands.Count >= 1)
			{
				reply.Append("-");
			}
			else
			{
				reply.Append(" ");
			}

            reply.Append(localHostName + " Hello " + name + " [" + peer + "], pleased to meet you");
			
			// Stops one short of the last entry, which gets the closing '250 ' line below.
			for (int i = 0; i < extendedCommands.Count - 1; i++)
			{
				reply.Append("\r\n250-" + (System.String) extendedCommands[i]);
			}
			
			if (extendedCommands.Count >= 1)
			{
				reply.Append("\r\n250 " + (System.String) extendedCommands[extendedCommands.Count - 1]);
			}
			
			seenHelo = true;
			return reply.ToString();
		}
		
		/// <summary>
		/// Same checks as parseEhlo, but always answers with a single 250 line and no extended
		/// list.
		/// </summary>
		protected internal virtual System.String parseHelo(IEnumerator command)
		{
			System.String name = null;
			System.Net.IPAddress peer = null;
			if (command.MoveNext())
			{
				name = ((System.String) command.Current).ToLower();
				
				// Check first word
				if (!name.Equals("helo"))
				{
					return kCommandUnrecognized;
				}
				
				if (seenHelo)
				{
                    return "503 mail2.example Duplicate HELO/EHLO";
				}
				if (command.MoveNext())
				{
					name = ((System.String) command.Current).ToLower();
                    peer = ((System.Net.IPEndPoint)(this.socket.RemoteEndPoint)).Address;
					debugPrint("REMOTEHOST: " + peer);
                    if (System.Net.Dns.GetHostName().ToLower().Equals(name))
					{
						honestPeer = true;
					}
					else
					{
						honestPeer = false;
					}
				}
				else
				{
					return "501 helo requires domain address";
				}
			}
			else
			{
				return kCommandUnrecognized;
			}
			
			seenHelo = true;
			return "250 " + localHostName + " Hello " + name + " [" + peer + "], pleased to meet you";
		}
		
		
		protected internal virtual System.String parseNonRFCMail(IEnumerator command)
		{
			System.String cmd = null;
			System.String fullPath = null;
			
			// Check we have MAIL FROM:<from_address>
			if (command.MoveNext())
			{
				cmd = ((System.String) command.Current).ToLower();
				if (!cmd.Equals("mail"))
				{
					return kCommandUnrecognized;
				}
				// A second MAIL discards the whole current transaction, recipients included, and
				// answers 503, so the client must send MAIL again.
				if (seenMail)
				{
					resetState();
					return "503 Sender already specified... reset state";
				}
				
				if (command.MoveNext())
				{
					cmd = ((System.String) command.Current).ToLower();
					if (!cmd.Equals("from:"))
					{
						return kSyntaxError;
					}
					
					if (command.MoveNext())
					{
						fullPath = (System.String) command.Current;
						
						// Check path syntax
						if (!checkPath(fullPath))
						{
							return "553 Requested Action not taken; mailbox syntax incorrect";
						}
					}
					else
					{
						return kSyntaxError;
					}
				}
				else
				{
					return kSyntaxError;
				}
			}
			else
			{
				return kCommandUnrecognized;
			}
			
			// We just have "MAIL FROM:a@b.c".  Can make use of the rest of the tokenizer
			// for optional arguments.
			
			seenMail = true;
			state = kMail;
			reversePath = fixReversePath(fullPath);
			debugPrint("GIVEN REVERSEPATH: " + fullPath);
			debugPrint("FIXED REVERSEPATH: " + reversePath);
			// The reply echoes the path as given, not the rewritten reversePath.
			return "250 " + fullPath + "... Sender OK";
		}
		
		protected internal virtual System.String parseMail(System.String commandString)
		{
			Tokenizer command = new Tokenizer(commandString);
			IEnumerator enum_Renamed = command;
			System.String exec = null;
			System.String fullPath = null;
			
			// Check we have MAIL FROM:<from_address>
			if (enum_Renamed.MoveNext())
			{
				exec = ((System.String) enum_Renamed.Current).ToLower();
				if (!exec.Equals("mail"))
				{
					return kCommandUnrecognized;
				}
				if (seenMail)
				{
					resetState();
					return "503 Sender already specified... reset state";
				}
				
				if (enum_Renamed.MoveNext())
				{
					exec = (System.String) enum_Renamed.Current;
					int colon = exec.IndexOf((System.Char) ':');
					if (colon == - 1 || colon >= exec.Length - 1)
					{
						return parseNonRFCMail(new Tokenizer(commandString));
					}
					
					System.String type = exec.Substring(0, (System.Math.Min(colon, exec.Length)) - (0));
					if (!type.Trim().ToLower().Equals("from"))
					{
						return parseNonRFCMail(new Tokenizer(commandString));
					}
					else
					{
						fullPath = exec.Substring(colon + 1);
					}
					
					// Check path syntax
					if (!checkPath(fullPath))
					{
						return "553 Requested Action not taken; mailbox syntax incorrect";
					}
				}
				else
				{
					return kSyntaxError;
				}
			}
			else
			{
				return kCommandUnrecognized;
			}
			
			// We just have "MAIL FROM:a@b.c".  Can make use of the rest of the tokenizer
			// for optional arguments.
			
			seenMail = true;
			state = kMail;
			reversePath = fixReversePath(fullPath);
			debugPrint("GIVEN REVERSEPATH: " + fullPath);
			debugPrint("FIXED REVERSEPATH: " + reversePath);
			return "250 " + fullPath + "... Sender OK";
		}
		
		protected internal static System.String fixReversePath(System.String path)
		{
			path = stripBrackets(path);
			return "<@" + localHostName + ":" + path + ">";
		}
		
		
		/// <summary>
		/// Answers 250 whatever follows the word, and changes no state.
		/// </summary>
		protected internal virtual System.String parseNoop(IEnumerator command)
		{
			return "250 OK";
		}
		
		
		/// <summary>
		/// The 221 reply is what makes Run leave its loop and close the connection; this method
		/// closes nothing itself.
		/// </summary>
		protected internal virtual System.String parseQuit(IEnumerator command)
		{
			System.String doIt = null;
			if (command.MoveNext())
			{
				doIt = ((System.String) command.Current).ToLower();
				if (!doIt.Equals("quit"))
				{
					return kCommandUnrecognized;
				}
			}
			else
			{
				return kCommandUnrecognized;
			}
			
			return "221 " + localHostName + " closing connection";
		}
		
		/// <summary>
		/// Spaced fallback for 'RCPT TO: &lt;x@y&gt;', mirroring parseNonRFCMail; like parseRcpt it
		/// needs an earlier MAIL.
		/// </summary>
		protected internal virtual System.String parseNonRFCRcpt(IEnumerator command)
		{
			System.String cmd = null;
			System.String fullPath = null;
			
			// Check we have RCPT TO:<to_address>
			if (command.MoveNext())
			{
				cmd = ((System.String) command.Current).ToLower();
				if (!cmd.Equals("rcpt"))
				{
					return kCommandUnrecognized;
				}
				if (!seenMail)
				{
					return "503 Need MAIL command";
				}
				
				if (command.MoveNext())
				{
					cmd = ((System.String) command.Current).ToLower();
					if (!cmd.Equals("to:"))
					{
						return kSyntaxError;
					}
					
					if (command.MoveNext())
					{
						fullPath = (System.String) command.Current;
						
						// Check path syntax
						if (!checkPath(fullPath))
						{
							return "553 Requested Action not taken; mailbox syntax incorrect";
						}
						
						if (forwardPaths == null)
						{
							forwardPaths = new System.Collections.ArrayList(10);
						}
						// Each accepted recipient is appended in rewritten form, with no duplicate
						// check, so one address given twice is stored twice.
						forwardPaths.Add(fixForwardPath(fullPath));
					}
					else
					{
						return kSyntaxError;
					}
				}
				else
				{
					return kSyntaxError;
				}
			}
			else
			{
				return kCommandUnrecognized;
			}
			
			seenRcpt = true;
			state = kRcpt;
			debugPrint("GIVEN FORWARDPATH: " + fullPath);
			// The argument is built whether or not debug is on, so fixForwardPath and any DNS
			// lookups it makes run a second time here.
			debugPrint("FIXED FORWARDPATH: " + fixForwardPath(fullPath));
			return "250 " + fullPath + "... Recipient OK";
		}
		
		/// <summary>
		/// Compact form 'RCPT TO:&lt;x@y&gt;', split the same way as parseMail with TO in place of
		/// FROM. It requires seenMail, and each success adds one entry to forwardPaths and sets
		/// seenRcpt, which DATA needs.
		/// </summary>
		protected internal virtual System.String parseRcpt(System.String commandString)
		{
			Tokenizer command = new Tokenizer(commandString);
			IEnumerator enum_Renamed = command;
			System.String exec = null;
			System.String fullPath = null;
			
			// Check we have RCPT TO:<to_address>
			if (enum_Renamed.MoveNext())
			{
				exec = ((System.String) enum_Renamed.Current).ToLower();
				if (!exec.Equals("rcpt"))
				{
					return kCommandUnrecognized;
				}
				if (!seenMail)
				{
					return "503 Need MAIL command";
				}
				
				if (enum_Renamed.MoveNext())
				{
					exec = (System.String) enum_Renamed.Current;
					int colon = exec.IndexOf((System.Char) ':');
					if (colon == - 1 || colon >= exec.Length - 1)
					{
						return parseNonRFCRcpt(new Tokenizer(commandString));
					}
					
					System.String type = exec.Substring(0, (System.Math.Min(colon, exec.Length)) - (0));
					if (!type.Trim().ToLower().Equals("to"))
					{
						return parseNonRFCRcpt(new Tokenizer(commandString));
					}
					else
					{
						fullPath = exec.Substring(colon + 1);
					}
					
					// Check path syntax
					if (!checkPath(fullPath))
					{
						return "553 Requested Action not taken; mailbox syntax incorrect";
					}
					
					if (forwardPaths == null)
					{
						// Created on the first recipient of a transaction; resetState sets it back
						// to null.
						forwardPaths = new System.Collections.ArrayList(10);
					}
					forwardPaths.Add(fixForwardPath(fullPath));
				}
				else
				{
					return kSyntaxError;
				}
			}
			else
			{
				return kCommandUnrecognized;
			}
			
			seenRcpt = true;
			state = kRcpt;
			debugPrint("GIVEN FORWARDPATH: " + fullPath);
			debugPrint("FIXED FORWARDPATH: " + fixForwardPath(fullPath));
			return "250 " + fullPath + "... Recipient OK";
		}
		
		protected internal static System.String fixForwardPath(System.String path)
		{
            
			// Deal with any brackets
			path = stripBrackets(path);
			
			// Deal with source routing (RFC 821.5.3)
			int colonIndex = path.IndexOf((System.Char) ':');
			if (colonIndex != - 1)
			{
				System.String super_Renamed = path.Substring(0, (System.Math.Min(colonIndex, path.Length)) - (0));
				
				// Drops the first character, the '@' that opens the hop.
				System.String hostName = super_Renamed.Substring(1);
				bool sourceRoutedForMe = false;
				
				int cutOffIndex = colonIndex + 1;
				// Split up array of hostnames
				int commaIndex = super_Renamed.IndexOf((System.Char) ',');
				if (commaIndex != - 1)
				{
					hostName = super_Renamed.Substring(1, commaIndex - 1);
					cutOffIndex = commaIndex + 1;
				}
				
				if (hostName != null)
				{
					try
					{
                        System.Net.IPAddress hostAddress = System.Net.Dns.GetHostByName(hostName).AddressList[0];
                        System.Net.IPAddress localAddress = System.Net.Dns.GetHostByName(localHostName).AddressList[0];
						
						// Only the first address of each DNS entry is compared.
						sourceRoutedForMe = hostAddress.Equals(localAddress);
					}
					catch (System.Exception)
					{
					}
				}
				
				// IP did not resolve to anything, we can assume it is not for us
				if (sourceRoutedForMe)
				{
					return "<" + path.Substring(cutOffIndex) + ">";
				}
			}
			
			// Build up the new Path
			return "<" + path + ">";
		}
		
		
		/// <summary> Checks to see that a path has matching &lt; and  &gt;s in it.</summary>
		public static bool checkPath(System.String path)
		{
			// Only the counts must balance, not their order: '<a@b>', 'a@b' and the empty string
			// pass, '<a@b' fails, and '>a<' also passes because its net count is 0.
			int bracketCount = 0;
			for (int i = 0; i < path.Length; i++)
			{
				if (path[i] == '<')
				{
					bracketCount++;
				}
				else if (path[i] == '>')
				{
					bracketCount--;
				}
			}
			return (bracketCount == 0);
		}
		
		/// <summary> Takes a path and removes the outside set of '&lt;' and '&gt;'.</summary>
		public static System.String stripBrackets(System.String path)
		{
			// Removes matching outer pairs repeatedly, so '<<a@b>>' becomes 'a@b' and '<>' becomes
			// the empty string. A lone '<', or a string not both starting with '<' and ending with
			// '>', comes back unchanged.
			while (path.Length > 1 && path[0] == '<' && path[path.Length - 1] == '>')
			{
				path = path.Substring(1, (path.Length - 1) - (1));
			}
			return path;
		}
		/// <summary>
		/// Empty here. parseData calls it after routeMessage, with the prepared text in data and
		/// the envelope in reversePath and forwardPaths, before resetState clears them.
		/// </summary>
		public virtual void  deliverMessage()
		{
            
		}
		
		// Fill this in with non-local mail shuffeling stuff if you like
		protected internal virtual void  routeMessage()
		{
		}
		
		/// <summary>
		/// Puts a Received line first, then copies data line by line, inserting a blank line where
		/// the header block ends unless the body already starts with one. Example: 'Subject:
		/// hi\nHello\n' becomes the Received line, 'Subject: hi', an empty line and 'Hello'.
		/// </summary>
		protected internal virtual void  prepareMessage()
		{
			
			System.DateTime now = System.DateTime.Now;
            // Day and month names come from the invariant culture; the offset from 'zzz', such as
            // '+02:00', loses its colon to give '+0200'.
            System.String time = now.ToString("ddd, d MMM yyyy HH:mm:ss ", System.Globalization.CultureInfo.InvariantCulture) + now.ToString("zzz").Replace(":", "");
            System.String hostName = sendingHost == null ? "UNKNOWN HOST" : sendingHost.ToString();
			
			System.String received = "Received: from " + hostName + " by " + localHostName + " with ESMTP; " + time;
			
			System.Text.StringBuilder tmp = new System.Text.StringBuilder("");
			tmp.Append(received + "\n");
			
			
			bool header = false; // Let's check for headers and add a blank line at the end of all headers
			
			// 'header' turns true once the header block has ended, and from then on every line is
			// copied as is. Before that, lines isHeader accepts, or that start with a space or
			// tab, stay in the block. Each piece keeps its trailing \n, so next is never empty and
			// next[0] is safe.
			int newLine = data.IndexOf("\n");
			System.String next = "";
			
			while (newLine != - 1)
			{
				next = data.Substring(0, (newLine + 1) - (0));
				data = data.Substring(newLine + 1);
				
				if (header)
				{
					tmp.Append(next);
				}
				else if (!isHeader(next) && next[0] != ' ' && next[0] != '\t')
				{
					// Not a header right now, but has been, so add a blank line and append next
					if (!header && !next.Trim().Equals(""))
					{
						// Skipped when the first non-header line is itself blank, so an existing
						// separator is not doubled.
						tmp.Append("\n");
					}
					tmp.Append(next);
					header = true;
				}
				else
				{
					// Just append current line
					tmp.Append(next);
				}
				newLine = data.IndexOf("\n");
			}
			// Appends whatever follows the last \n. parseData ends every line with \n, so this is
			// normally empty.
			tmp.Append(data);
			
			// Final Message
			data = tmp.ToString();
			
			debugPrint("PREPARED DATA: " + data);
		}
		
		
		/// <summary>
		/// True when the line has a colon and no space before it: 'Subject: hi' and 'X-Tag:1' pass,
		/// while 'Re hi: x' and a line without a colon fail. A tab before the colon is not
		/// rejected.
		/// </summary>
		public virtual bool isHeader(System.String line)
		{
			int colon = line.IndexOf((System.Char) ':');
			if (colon == - 1)
			{
				return false;
			}
			
			System.String header = line.Substring(0, (System.Math.Min(colon, line.Length)) - (0));
			
			for (int i = 0; i < header.Length; i++)
			{
				if (header[i] == ' ')
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Clears the transaction through resetState and keeps the HELO state.
		/// </summary>
		protected internal virtual System.String parseRset(IEnumerator command)
		{
			System.String doIt = null;
			if (command.MoveNext())
			{
				doIt = ((System.String) command.Current).ToLower();
				if (!doIt.Equals("rset"))
				{
					return kCommandUnrecognized;
				}
				
				// RESET the state variable
				resetState();
			}
			else
			{
				return kCommandUnrecognized;
			}
			return "250 Reset state";
		}
		
		/// <summary>
		/// Never confirms an address: any argument gets 550, and a missing one gets 500.
		/// </summary>
		protected internal virtual System.String parseVrfy(IEnumerator command)
		{
			System.String doIt = null;
			if (command.MoveNext())
			{
				doIt = ((System.String) command.Current).ToLower();
				if (!doIt.Equals("vrfy"))
				{
					return kCommandUnrecognized;
				}
				
				// Should be 550, else 250
				if (command.MoveNext())
				{
					doIt = (System.String) command.Current;
					return "550 " + doIt + "... user unknown";
				}
				return "500 Syntax error, missing id";
			}
			return kCommandUnrecognized;
		}
		/// <summary>
		/// Sends the 220 greeting, then handles one line per pass until input ends or a reply
		/// starts with 221 or 421. The upper-cased first word selects the parser, which receives
		/// the whole trimmed line, so every registered parser must accept its own command word at
		/// the start.
		/// </summary>
		public override void  Run()
		{
			bool loop = true;
			System.String command = null;
			System.String command_response = null;
			System.String token = null;
			
			ICommandParser parser = null;
			
			// wait for HELO command
			
			write("220 " + greeting);
			
			while (loop)
			{
				
				command = read();
				
				if (command != null)
				{
					debugPrint("READ: " + command);
					// After trimming, a blank line gives the empty token, which is not registered
					// and gets 500.
					command = command.Trim();
				}
				
				if (command != null)
				{
					int spaceIndex = command.IndexOf((System.Char) ' ');
					if (spaceIndex == - 1)
					{
						spaceIndex = command.Length;
					}
					token = command.Substring(0, (System.Math.Min(spaceIndex, command.Length)) - (0)).ToUpper();
					
					parser = (ICommandParser) commandHash[token];
					
					if (parser != null)
					{
						command_response = parser.parseCommand(command);
					}
					else
					{
						command_response = kCommandUnrecognized;
					}
					
					debugPrint("RESPONSE: " + command_response);
					write(command_response);
					
					// Searches only the first three characters, so only a reply beginning with 221
					// or 421 ends the session; '250 221 ...' does not.
					if (command_response.Substring(0, (System.Math.Min(3, command_response.Length)) - (0)).IndexOf("221") != - 1 || command_response.Substring(0, (System.Math.Min(3, command_response.Length)) - (0)).IndexOf("421") != - 1)
					{
						loop = false;
						close();
					}
				}
				else
				{
					loop = false;
					close();
				}
			}
			
			Interrupt();
		}

        /// <summary>
        /// Sends 221 before closing; the order matters because write does nothing once close has
        /// cleared isConnected.
        /// </summary>
        public virtual void disconnect()
        {
            write("221 " + localHostName + " Service closing transmission channel");
            close();
            Interrupt();
        }

        /// <summary> Reads a line in from the receiver.  In order to read a whole line,
		/// this method should be called once for each expected message
		/// </summary>
        /// <request to read>The desired line from stream</request>
        protected internal virtual System.String read()
        {
            // Returns null when not connected, at end of stream, or after a logged IOException;
            // Run treats every null as the end of the session.
            System.String line = null;

            // Exit if we are no longer connected
            if (isConnected)
            {

                try
                {
                    line = in_Renamed.ReadLine();

                    if (line == null)
                    {
                        debugPrint("End of stream reported by readLine()");
                    }
                }
                catch (IOException err)
                {
                    errorPrint("failed to read from stream: " + err);
                }
                return line;
            }
            return null;
        }

        /// <summary> Writes a line out to the receiver.  In order to end the line,
        /// a CRLF must be sent.</summary>
        /// <PARAM name="desired">the command to send to the server, CRLF
        /// is not necessary.</PARAM>
        protected internal virtual void write(System.String string_Renamed)
        {
            // Locked like close(), so a disconnect() from another thread neither mixes its
            // reply into one being written nor closes the stream under it.
            lock (this)
            {
                // Exit if we are no longer connected
                if (isConnected)
                {
                    // kCRLF ends each reply; multi-line replies such as EHLO already carry CRLF
                    // between their lines.
                    out_Renamed.Write(string_Renamed + kCRLF);
                    out_Renamed.Flush();
                }
            }
        }
		/// <summary> Called when you want to close out the whole thread because one of the streams
		/// has failed or the Run loop has exited.  Sets out_Renamed and in_Renamed to null, closing
		/// the given thread.
		/// </summary>
		protected internal virtual void  close()
		{
            // Each stream and the socket are closed once and their fields nulled, so a repeated
            // call only clears isConnected again. Because both NetworkStreams own the socket,
            // closing them already shuts it before socket.Close runs.
            lock (this)
			{
				if (out_Renamed != null)
				{
					out_Renamed.Close();
					out_Renamed = null;
				}
				
				try
				{
					if (in_Renamed != null)
					{
						in_Renamed.Close();
						in_Renamed = null;
					}
					if (socket != null)
					{
						socket.Close();
						socket = null;
					}
				}
				catch (IOException err)
				{
					errorPrint("troubles closing connection: " + err);
					isConnected = false;
				}
				
				isConnected = false;
			}
		}
        /*
		 * Printing Methods 
		 */
		
		protected internal virtual void  errorPrint(System.String line)
		{
			// Always printed to standard output with the myId tag; debugPrint prints only after
			// Debug has been set true.
			Console.Out.WriteLine("ESMTPReceiver error (" + myId + "): " + line);
		}
		
		protected internal virtual void  debugPrint(System.String line)
		{
			if (this.debug)
			{
                Console.Out.WriteLine("ESMTPReceiver (" + myId + "): " + line);
			}
		}
		
		
		/// <summary>
		/// Writer over Stream.Null whose Write(char[], int, int), Flush and Close do nothing.
		/// </summary>
		public class FakeWriter:StreamWriter
		{
			public FakeWriter(ESMTPReceiver enclosingInstance):base(Stream.Null)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(ESMTPReceiver enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private ESMTPReceiver enclosingInstance;
			public ESMTPReceiver Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override void  Write(char[] cbuf, int off, int len)
			{
			}
			public override void  Flush()
			{
			}
			public override void  Close()
			{
			}
		}
		
		/// <summary>
		/// Reader over Stream.Null; Read passes straight through to the base reader, and Close does
		/// nothing.
		/// </summary>
		internal class FakeReader:StreamReader
		{
			private void  InitBlock(ESMTPReceiver enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private ESMTPReceiver enclosingInstance;
			public ESMTPReceiver Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			internal FakeReader(ESMTPReceiver enclosingInstance):base(Stream.Null)
			{
				InitBlock(enclosingInstance);
			}
			public override int Read(char[] cbuf, int off, int len)
			{
                return base.Read(cbuf, off, len);
			}
			public override void  Close()
			{
			}
		}
	}
}
