/*
 * Accepts HTTP PUT uploads and writes each request body to a file under html_directory.
 * handleRequest resolves the target through getFile and reads Expect and Content-Length from the
 * raw request text. It then runs size, overwrite and writability checks and copies the body from
 * the client stream to the file byte by byte. Each of the three checks, on failure, answers with a
 * 417 page when the client sent Expect: 100-, otherwise with a 204 line. A finished copy answers
 * 201.
 */
namespace com.belrovex.httpd
{
	using System;
	using AgentRequest = com.belrovex.nk.AgentRequest;
	using RequestAgent = com.belrovex.nk.RequestAgent;
	using ServiceManager = com.belrovex.nk.ServiceManager;
	using Application = System.Windows.Forms.Application;
	
	public class HTTPPutAgent:RequestAgent
	{
		/// <summary>
		/// html_directory is the html folder beside the executable, with a trailing separator. A
		/// max_put_size of -1 means no limit.
		/// </summary>
		public override void  initProps()
		{
			setDefault("html_directory", Application.StartupPath 
			                              + System.IO.Path.DirectorySeparatorChar 
			                              + "html" + System.IO.Path.DirectorySeparatorChar);
			setDefault("max_put_size", "-1");
			setDefault("allow_overwriting", "true");
			setDefault("make_directories", "false");
			setDefault("service_name", "http_put.agent");
		}
		
		public override void  start()
		{
			ServiceManager.register(getString("service_name"), this);
		}
		
		/**
		* Gets the file given a relative uri path
		* @ret FileInfo
		*/
		public virtual System.IO.FileInfo getFile(System.String uri)
		{
			// The relative uri is joined to html_directory and the resulting full path is compared
			// with the base's full path. A path that does not start with the base gives null.
			// Example: base C:\app\html\ with uri ../x.txt resolves to C:\app\x.txt, which lacks
			// the prefix.
			System.IO.FileInfo file = null;
			// the uri will most likely have no leading file seperator, so we add one
			file = new System.IO.FileInfo(getString("html_directory") + System.IO.Path.DirectorySeparatorChar + uri);
			
			System.IO.FileInfo baseDir = new System.IO.FileInfo(getString("html_directory"));
			try
			{
				System.String filestr = file.FullName;
				System.String basestr = baseDir.FullName;
				
				// ensure the directory (html dir) we have been asked to put in is
				// directly under the given base dir
				if (!filestr.StartsWith(basestr))
				{
					file = null;
				}
				else if (getBoolean("make_directories"))
				{
					// With make_directories on, the parent folder and any missing ancestors are
					// created. With it off, a missing parent makes the FileStream constructor
					// below fail, and the PUT ends in 204.
					System.IO.FileInfo parent = new System.IO.FileInfo(file.DirectoryName);
					if (!((System.IO.File.Exists(parent.FullName) || System.IO.Directory.Exists(parent.FullName))))
					{
						// make all directories if they do not exist
						System.IO.Directory.CreateDirectory(parent.FullName);
					}
				}
			}
			catch (System.Exception e)
			{
				// On an exception the error is logged and the file built above is still returned.
				error("Cannot create canonical paths", e);
			}
			return file;
		}
		
		/**
		* Handles the request from the HTTPServer
		* @param AgentRequest - must be an HTTPAgentRequest
		*/
		public override void  handleRequest(AgentRequest request)
		{
			// Any other AgentRequest type makes this cast throw. The 'path' prop picks the file,
			// and 'request' holds the raw header text scanned below.
			HTTPAgentRequest httpRequest = (HTTPAgentRequest) request;
			System.IO.FileInfo fileToPut = getFile(httpRequest.Props.getString("path"));
			if (fileToPut != null)
			{
				bool successFlag = false;
				int contentLength = - 1;
				System.String rawReq = httpRequest.Props.getString("request");
				bool expectContinue = false;
				// Headers are matched on a lowercased copy, so any capitalisation of the Expect
				// header counts.
				if (rawReq.ToLower().IndexOf("expect: 100-") != - 1)
				{
					expectContinue = true;
				}
				// The value is cut from the original text: skip the 15 characters of
				// 'content-length:', stop at the next newline, and trim the spaces and the
				// carriage return. Example: 'Content-Length: 2048\r\n' yields 2048. Int32.Parse
				// throws on non-numeric text, and this method does not catch it.
				int index = rawReq.ToLower().IndexOf("content-length:");
				if (index != - 1)
				{
					index = index + 15;
					rawReq = rawReq.Substring(index);
					index = rawReq.IndexOf("\n");
					if (index != - 1)
					{
						rawReq = rawReq.Substring(0, (index) - (0));
					}
					rawReq = rawReq.Trim();
					contentLength = System.Int32.Parse(rawReq);
				}
				
				// ensure client isn't trying to upload file that is too large
				if (getInteger("max_put_size") != - 1 && 
					contentLength != - 1 && 
					getInteger("max_put_size") < contentLength)
				{
					// A request is rejected only when both a limit and a length are known. A limit
					// of 1000 with a length of 2048 lands here, while a request without
					// Content-Length passes at any size.
					error("Attempting to PUT a file larger than 'max_put_size' (" + getInteger("max_put_size"));
					if (expectContinue)
					{
						// Need to send 417 code
						httpRequest.print(WebServer.getHTMLByCode(417));
					}
					else
					{
						httpRequest.println("HTTP/1.1 204 Error\r\n\r\n");
					}
					return ;
				}

				if (fileToPut.Exists && !getBoolean("allow_overwriting"))
				{
					error("Cannot overwrite file: " + fileToPut);
					if (expectContinue)
					{
						// Need to send 417 code
						httpRequest.print(WebServer.getHTMLByCode(417));
					}
					else
					{
						httpRequest.println("HTTP/1.1 204 Error\r\n\r\n");
					}
					return ;
				}

				// Only existing files are probed. OpenWrite opens without truncating, and any
				// exception, such as a read-only file, counts as not writable.
				bool writable = true;
				if (fileToPut.Exists)
				{
					try
					{
						using (System.IO.FileStream probe = fileToPut.OpenWrite())
						{
							writable = probe.CanWrite;
						}
					}
					catch (System.Exception)
					{
						writable = false;
					}
				}
				if (!writable)
				{
					error("Writing to file: " + fileToPut + " is not allowed");
					if (expectContinue)
					{
						// Need to send 417 code
						httpRequest.print(WebServer.getHTMLByCode(417));
					}
					else
					{
						httpRequest.println("HTTP/1.1 204 Error\r\n\r\n");
					}
					return ;
				}

				if (expectContinue)
				{
					httpRequest.print(WebServer.getHTMLByCode(WebServer.CONTINUE));
				}
				// read in from socket and write to file
				if (contentLength == - 1)
				{
					// read until connection is closed
					System.IO.FileStream fileOut = null;
					// Without Content-Length the body runs until the client stream reports end of
					// input. FileMode.Create replaces any existing content.
					try
					{
						fileOut = new System.IO.FileStream(fileToPut.FullName, System.IO.FileMode.Create);
						int read = httpRequest.ClientInputStream.ReadByte();
						while (read != - 1)
						{
							fileOut.WriteByte((System.Byte) read);
							read = httpRequest.ClientInputStream.ReadByte();
						}
						
						fileOut.Flush();
						successFlag = true;
					}
					catch (System.Exception e)
					{
						error("Error putting file on local system" + e.Message);
					}
					try
					{
						fileOut.Close();
					}
					catch (System.Exception)
					{
					}
				}
				else
				{
					System.IO.FileStream fileOut = null;
					try
					{
						fileOut = new System.IO.FileStream(fileToPut.FullName, System.IO.FileMode.Create);
						// Exactly contentLength bytes are read, and anything after them stays
						// unread on the stream.
						for (int i = 0; i < contentLength; i++)
						{
							int read = httpRequest.ClientInputStream.ReadByte();
							// A body cut short is an error, not a created file.
							if (read == - 1)
								throw new System.IO.EndOfStreamException("Body ended after " + i + " of " + contentLength + " bytes");
							fileOut.WriteByte((System.Byte) read);
						}
						fileOut.Flush();
						successFlag = true;
					}
					catch (System.Exception e)
					{
						error("Error putting file on local system. " + e.Message);
					}
					finally
					{
						try
						{
							fileOut.Close();
						}
						catch (System.Exception)
						{
						}
					}
				}
				
				// Every failure during the copy gets the same 204 Error line as the checks above.
				if (successFlag)
				{
					httpRequest.println("HTTP/1.1 201 File Created\r\n\r\n");
				}
				else
				{
					httpRequest.println("HTTP/1.1 204 Error\r\n\r\n");
				}
			}
			else
			{
				// A null from getFile is answered with 204 even when the client sent Expect.
				httpRequest.println("HTTP/1.1 204 Error\r\n\r\n");
			}
		}
	}
}
