/*
 * Wraps one HTTP exchange: the raw request text kept under the "request" property, plus the
 * streams used to answer it. On construction the header block is split into lowercased name/value
 * pairs and stored under "http_headers". The getters re-scan the raw text for body, headers,
 * Content-Length, cookies and If-Modified-Since. Every print or println first passes through
 * handleResponseHeader, which either records a caller-written status line or emits one generated
 * header block, and then through updateFlags, which tracks where a caller-written header ends so
 * HEAD replies carry no body. With bufferOutput set, output collects in dataBuffer until close
 * sends it with a Content-Length added.
 */
namespace com.belrovex.httpd
{
    using System;
    using AgentRequest = com.belrovex.nk.AgentRequest;
    using Props = com.belrovex.props.Props;
    using SessionManagerInterface = com.belrovex.om.SessionManagerInterface;
    using StringTools = com.belrovex.util.StringTools;
    using Socket = System.Net.Sockets.Socket;
    /// <summary>
    /// The output state kept by the fields below is shared by print, println, handleResponseHeader,
    /// updateFlags and close, so these methods must be used on one request in write order.
    /// </summary>
    [Serializable]
    public class HTTPAgentRequest : AgentRequest
    {
        /// <summary>
        /// Number of characters close converts, writes and flushes per step when it sends buffered
        /// output and byteWiseWriting is off.
        /// </summary>
        private const int OUTPUT_BLOCK_SIZE = 1024;

        /// <summary>
        /// Each constructor calls this first, so dataBuffer exists before any buffered print or
        /// close.
        /// </summary>
        private void  InitBlock()
        {
            dataBuffer = new System.Text.StringBuilder();
        }
        
        /// <summary> Get the Client Input Stream
        /// 
        /// </summary>
        /// <value> the client input stream
        /// 
        /// </value>
        virtual public System.IO.Stream ClientInputStream
        {
            get
            {
                // Set only by the constructors that take an input stream; the other two leave it
                // null.
                return browserIn;
            }
        }

        /// <summary> Get the body of the http request
        /// 
        /// </summary>
        /// <returns> HTTP request body
        /// 
        /// </returns>
        virtual public System.String RequestBody
        {
            get
            {
			
                // Returns an empty string when the request has neither a "\n\n" nor a "\r\n\r\n"
                // separator.
                System.String body = "";
                System.String request = getString("request");
                int pos = request.IndexOf("\n\n");
                if (pos != - 1)
                {
                    // Whichever separator comes first marks the end of the headers. For "A:
                    // b\r\n\r\nx\n\ny" the CRLF form is at 4, before "\n\n" at 10, so 4 characters
                    // are skipped and the body is "x\n\ny". A "\r\n\r\n" never contains "\n\n", so
                    // pure CRLF requests reach the else branch at 61.
                    if (((request.IndexOf("\r\n\r\n") != - 1)) && request.IndexOf("\r\n\r\n") < pos)
                    {
                        pos = request.IndexOf("\r\n\r\n");
                        if (pos != - 1)
                            body = request.Substring(pos + 4);
                    }
                    else
                        body = request.Substring(pos + 2);
                }
                else
                {
                    pos = request.IndexOf("\r\n\r\n");
                    if (pos != - 1)
                        body = request.Substring(pos + 4);
                }
                return body;
			
            }
			
        }

        /// <summary> Get the http headers from the request
        /// 
        /// </summary>
        /// <returns> HTTP request headers
        /// 
        /// </returns>
        virtual public System.String RequestHeaders
        {
            get
            {
			
                // Same separator choice as RequestBody. The result still holds the request line,
                // and it is the whole request when no separator exists.
                System.String headers = "";
                System.String request = getString("request");
                int pos = request.IndexOf("\n\n");
                if (pos != - 1)
                {
                    if (((request.IndexOf("\r\n\r\n") != - 1)) && request.IndexOf("\r\n\r\n") < pos)
                        pos = request.IndexOf("\r\n\r\n");
                    if (pos != - 1)
                        headers = request.Substring(0, (pos) - (0));
                    else
                        headers = request;
                }
                else
                {
                    pos = request.IndexOf("\r\n\r\n");
                    if (pos != - 1)
                        headers = request.Substring(0, (pos) - (0));
                    else
                        headers = request;
                }
                return headers;
			
            }
			
        }

        /// <summary> Get the content length of this http request
        /// 
        /// </summary>
        /// <returns> content length
        /// 
        /// </returns>
        virtual public int ContentLength
        {
            get
            {
			
                // Stays -1 when no spelling is found or the value cannot be parsed. The spellings
                // are tried in order, each over the whole request text, and other casings such as
                // all capitals are not matched. For "Content-Length: 42\r\n" the text between the
                // colon and "\n" is " 42\r", which trims to 42.
                int _contentLength = - 1;
                System.String request = getString("request");
                int pos = request.IndexOf("Content-Length");
                if (pos == - 1)
                {
                    pos = request.IndexOf("Content-length");
                    if (pos == - 1)
                    {
                        pos = request.IndexOf("content-length");
                    }
                }
                if (pos != - 1)
                {
                    pos = request.IndexOf(":", pos);
                    try
                    {
                        // The value runs from the colon to the next "\n", and Trim drops a
                        // trailing "\r". A missing colon or newline makes Substring or IndexOf
                        // throw ArgumentOutOfRangeException, which is an ArgumentException, so -1
                        // is returned, as it is for a value out of the int range.
                        int val_Renamed = System.Int32.Parse(request.Substring(pos + 1, (request.IndexOf("\n", pos)) - (pos + 1)).Trim());
                        _contentLength = val_Renamed;
                    }
                    catch (System.FormatException)
                    {
                    }
                    catch (System.ArgumentException)
                    {
                    }
                    catch (System.OverflowException)
                    {
                    }
                }
                return _contentLength;
			
            }
			
        }
        /// <summary> Get a Props containing all the cookies presented by the client in
        /// this request
        /// 
        /// </summary>
        /// <value> Props containing cookies
        /// 
        /// </value>
        virtual public Props Cookies
        {
            get
            {
			
                // Parses the headers on every call while clientCookies is null and returns a new
                // Props; once clientCookies is set, that object is returned as is.
                if (clientCookies == null)
                {
                    Props newProps = new Props();
                    System.String cookies = RequestHeaders;

                    // Only the first "Cookie:" occurrence is read, matched case-sensitively; 7 is
                    // the length of "Cookie:", and the value runs to the end of that line.
                    int pos = cookies.IndexOf("Cookie:");
                    if (pos != - 1)
                    {
                        cookies = cookies.Substring(pos + 7).Trim();
                        pos = cookies.IndexOf("\n");
                        if (pos != - 1)
                            cookies = cookies.Substring(0, (pos) - (0)).Trim();

                        pos = cookies.IndexOf("=");
                        // Each pass takes one ';'-separated item. "name=value" items are split at
                        // their first '=', and items without '=' get the value "NO_VALUE". For
                        // "a=1; b; c=3": a gets 1; then '=' is at 4 but ';' at 1, so b gets
                        // NO_VALUE; then c has no ';' after it and gets 3.
                        while (cookies.Trim().Length > 0)
                        {
                            if (pos != - 1)
                            {
                                // True when the next '=' lies inside the current item, either
                                // before the next ';' or with no ';' left at all.
                                if (((cookies.IndexOf(";") != - 1) && cookies.IndexOf(";") > pos) || cookies.IndexOf(";") == - 1)
                                {
                                    int vars_Renamed = cookies.IndexOf(";", pos);
                                    if (vars_Renamed != - 1)
                                    {
                                        newProps.setProperty(cookies.Substring(0, (pos) - (0)).Trim(), cookies.Substring(pos + 1, (vars_Renamed) - (pos + 1)).Trim());
                                        cookies = cookies.Substring(vars_Renamed + 1).Trim();
                                        pos = cookies.IndexOf("=");
                                    }
                                    else
                                    {
                                        newProps.setProperty(cookies.Substring(0, (pos) - (0)).Trim(), cookies.Substring(pos + 1).Trim());
                                        cookies = "";
                                    }
                                }
                                else
                                {
                                    // The next '=' belongs to a later item, so the text up to this
                                    // ';' is a name with no value.
                                    pos = cookies.IndexOf(";");
                                    newProps.setProperty(cookies.Substring(0, (pos) - (0)).Trim(), "NO_VALUE");
                                    cookies = cookies.Substring(pos + 1);

                                    pos = cookies.IndexOf("=");
                                }
                            }
				        	else if (cookies.IndexOf(";") != - 1)
                            {
                                // Reached when no '=' remains in the text but a ';' does.
                                pos = cookies.IndexOf(";");
                                newProps.setProperty(cookies.Substring(0, (pos) - (0)).Trim(), "NO_VALUE");
                                cookies = cookies.Substring(pos + 1);
                                pos = cookies.IndexOf("=");									
                            }
                            else
                            {
                                // Last item, with neither '=' nor ';'.
                                newProps.setProperty(cookies.Trim(), "NO_VALUE");
                                cookies = "";
                            }
                        }
                    }

                    return newProps;					
				}
				else
				{
                    return clientCookies;
				}
			
            }
			
        }

        /// <summary> Get the date from the last modified length of this http request
        /// 
        /// </summary>
        /// <returns> last modified length
        /// 
        /// </returns>
        virtual public System.DateTime IfModifiedSince
        {
            get
            {
                // Zero ticks, which is DateTime.MinValue, is returned when the header is absent or
                // its value does not parse.
                System.DateTime modifiedSince = new System.DateTime(0L);
                System.String request = getString("request");
                System.String request_LCase = request.ToLower();
                // The name is searched case-insensitively in a lowercase copy, and the positions
                // found there are used to cut the original text, so the date keeps its case.
                if (request_LCase.IndexOf("if-modified-since") != - 1)
                {
                    int pos = request_LCase.IndexOf("if-modified-since");
                    pos = request_LCase.IndexOf(":", pos);

                    request = request.Substring(pos + 1);
                    pos = request.IndexOf("\n");
                    if (pos != - 1)
                        request = request.Substring(0, (pos) - (0)).Trim();
                    else
                        request.Trim();
                    try
                    {
                        // The value runs from the colon to the end of that header line. Only
                        // FormatException is caught.
                        modifiedSince = System.DateTime.Parse(request);
                    }
                    catch (System.FormatException)
                    {
                        //do nothing
                    }
                }
                return modifiedSince;
			
            }
			
        }

        /// <summary>
        /// Status line that createResponseHeaders puts first in a generated header block.
        /// </summary>
        public System.String defaultResponse = "HTTP/1.1 200 Ok\r\n";
        /// <summary>
        /// When true, writes go through writeData one byte at a time, flushing after each byte.
        /// </summary>
        public bool byteWiseWriting = false;
        /// <summary>
        /// When true, print and println only append to dataBuffer, and nothing reaches the stream
        /// until close.
        /// </summary>
        public bool bufferOutput = false;
        /// <summary>
        /// True from a caller-written line starting with "HTTP" until updateFlags or a HEAD trim
        /// sees the blank line that ends the header block.
        /// </summary>
        public bool headerSending = false;
        /// <summary>
        /// Once true, handleResponseHeader does nothing, so at most one header block is generated
        /// per request.
        /// </summary>
        public bool headerSent = false;
        /// <summary>
        /// Set by updateFlags when a header chunk's only newline is its last character, so that a
        /// following chunk beginning with a newline completes the blank line.
        /// </summary>
        private bool newline;
        protected internal System.Text.StringBuilder dataBuffer;
        protected internal System.IO.Stream browserIn;
        /// <summary>
        /// Set-Cookie values queued by addCookie and read only by createResponseHeaders.
        /// </summary>
        protected internal System.Collections.ArrayList myCookies;
        protected internal Props clientCookies = null;
        /// <summary>
        /// Cached by getSessionID; both overloads share it.
        /// </summary>
        protected internal System.String sessionID;
        /// <summary>
        /// When true, only header text is written and body text is dropped.
        /// </summary>
        protected internal bool isHeadReq = false;
        //Gets and sets the isHeadReq value
        virtual public bool HeadRequest
        {
            get
            {
                return isHeadReq;
            }

            set
            {
                isHeadReq = value;
            }

        }

        /// <summary>
        /// Status code of the reply: the second token of a caller-written status line, or "200"
        /// when the header block is generated.
        /// </summary>
        protected internal System.String returnVal;
        
        public HTTPAgentRequest(Props p, System.IO.Stream outputStream, System.IO.Stream err) : base(p, outputStream, err)
        {
            InitBlock();
            // Runs after the base constructor, so the parsed headers are added to the same Props
            // the request was built from.
            setHeaderProps(p);
        }
        
        public HTTPAgentRequest(Props p, System.IO.Stream outputStream, System.IO.Stream err, Socket underlyingSocket) : base(p, outputStream, err)
        {
            InitBlock();
            // Stores the socket in p under the key that getUnderlyingSocket looks up.
            p.setProperty("internal_underlying_socket", underlyingSocket);
            setHeaderProps(p);
        }
        
        public HTTPAgentRequest(Props p, System.IO.Stream outputStream, System.IO.Stream err, System.IO.Stream in_Renamed) : base(p, outputStream, err)
        {
            InitBlock();
            this.browserIn = in_Renamed;
            setHeaderProps(p);
        }
        
        public HTTPAgentRequest(Props p, System.IO.Stream outputStream, System.IO.Stream err, System.IO.Stream in_Renamed, Socket underlyingSocket) : base(p, outputStream, err)
        {
            InitBlock();
            p.setProperty("internal_underlying_socket", underlyingSocket);
            this.browserIn = in_Renamed;
            setHeaderProps(p);
        }
        
        
        private void  setHeaderProps(Props p)
        {
            // break up http headers and add to properties
            System.String headers = "";
            System.String request = p.getString("request");
            // A missing "\n\n" makes Substring throw on pos -1. The code then falls back to
            // "\r\n\r\n", and then to the whole request. As in RequestHeaders, an earlier
            // "\r\n\r\n" wins over a "\n\n" in the body.
            int pos = request.IndexOf("\n\n");
            if (((request.IndexOf("\r\n\r\n") != - 1)) && request.IndexOf("\r\n\r\n") < pos)
                pos = request.IndexOf("\r\n\r\n");
            try
            {
                headers = request.Substring(0, (pos) - (0));
            }
            catch (System.ArgumentOutOfRangeException)
            {
                pos = request.IndexOf("\r\n\r\n");
                try
                {
                    headers = request.Substring(0, (pos) - (0));
                }
                catch (System.ArgumentOutOfRangeException)
                {
                    headers = request;
                }
            }
            // Drops the request line and parses the rest. For "GET / HTTP/1.1\r\nHost: x\r\n\r\n"
            // the header text is "GET / HTTP/1.1\r\nHost: x", which leaves "Host: x" and gives
            // host = "x". A request with only a request line yields no headers.
            pos = headers.IndexOf("\n");
            if (pos != - 1)
            {
                //throw away request line
                headers = headers.Substring(pos + 1).Trim();
            }
            else
            {
                headers = "";
            }
            Props tempProps = parseHTTPRequestHeaders(headers);
            // The container, not the temporary Props, is stored, so keys such as
            // "http_headers:user-agent" can be looked up through it.
            p.setProperty("http_headers", tempProps.PropsContainer);
        }
        
        /// <summary>
        /// Joins folded lines, where a line that starts with whitespace is appended to the previous
        /// one after a single space. Names are lowercased and '\r' is removed. Values lose leading
        /// spaces, tabs and form feeds. Input with one line and no colon yields an empty Props.
        /// </summary>
        protected static Props parseHTTPRequestHeaders(System.String httpRequest)
        {
            Props requestHeaders = new Props();

            char[] tokens = new char[] { ' ', '\t', '\f' };
            httpRequest = httpRequest.Trim();

            System.Text.StringBuilder line = new System.Text.StringBuilder();
            int pos = httpRequest.IndexOf("\n");
            System.String temp = "";
            // If the first line has no colon, it is taken to be a request line and skipped, and
            // parsing starts from the second line.
            if (pos != - 1)
            {
                temp = httpRequest.Substring(0, (pos) - (0));
                httpRequest = httpRequest.Substring(pos + 1);
                pos = temp.IndexOf(":");
                if (pos == - 1)
                {
                    pos = httpRequest.IndexOf("\n");
                    if (pos != - 1)
                    {
                        temp = httpRequest.Substring(0, (pos) - (0));
                        httpRequest = httpRequest.Substring(pos + 1);
                    }
                    else if (httpRequest.Length > 2)
                    {
                        temp = httpRequest;
                        httpRequest = "";
                    }
                    else
                    {
                        temp = "";
                    }
                }
            }
            else if (httpRequest.Length > 0)
            {
                if (httpRequest.IndexOf(":") != - 1)
                {
                    temp = httpRequest;
                    httpRequest = "";
                }
            }
            // line holds the logical header being built. When a line that does not start with
            // whitespace arrives, the previous logical header is stored and a new one begins. On
            // the first pass line is empty, so nothing is stored.
            while (temp.Length > 0)
            {
                if (System.Char.IsWhiteSpace(temp[0]))
                {
                    temp = temp.TrimStart(tokens);
                    temp = temp.Replace("\r", "");
                    line.Append(' ');
                    line.Append(temp);
                }
                else
                {
                    System.String febLine = line.ToString();
                    pos = febLine.IndexOf(":");
                    if (pos != - 1 || (febLine.Length > 0 && System.Char.IsWhiteSpace(febLine[0])))
                    {
                        // The split is at the first colon, so "Host: a:8080" gives host =
                        // "a:8080".
                        System.String key = febLine.Substring(0, (pos) - (0)).ToLower();
                        System.String val_Renamed = febLine.Substring(pos + 1).TrimStart(tokens);
                        if (requestHeaders.hasProperty(key))
                        {
                            // A repeated name keeps both values joined by a space: "Accept: a"
                            // followed by "accept: b" gives accept = "a b".
                            requestHeaders.setProperty(key, requestHeaders.getString(key) + " " + val_Renamed);
                        }
                        else
                        {
                            requestHeaders.setProperty(key, val_Renamed);
                        }

                    }
                    line = new System.Text.StringBuilder();
                    line.Append(temp.Replace("\r", ""));
                }
                
                // Fetches the next physical line. When none is left the loop ends with the last
                // logical header still in line, which the block at 464 stores.
                pos = httpRequest.IndexOf("\n");
                if (pos != - 1)
                {
                    temp = httpRequest.Substring(0, (pos) - (0));
                    httpRequest = httpRequest.Substring(pos + 1);
                }
                else if(httpRequest.Length > 0)
                {
                    temp = httpRequest;
                    httpRequest = "";   
                }
                else
                {
                    break;
                }
            }
            // Stores the final logical header with the same rules, including the joining of
            // repeated names.
            if (line.Length > 0)
            {
                System.String febLine = line.ToString();
                pos = febLine.IndexOf(":");
                if (pos != - 1)
                {
                    System.String key = febLine.Substring(0, (pos) - (0)).ToLower();
                    System.String val_Renamed = febLine.Substring(pos + 1).TrimStart(tokens);
                    if (requestHeaders.hasProperty(key))
                    {
                        requestHeaders.setProperty(key, requestHeaders.getString(key) + " " + val_Renamed);
                    }
                    else
                    {
                        requestHeaders.setProperty(key, val_Renamed);
                    }
                }
            }
            return requestHeaders;
        }  
        
        
        /// <summary> Get the user agent making this request</summary>
        public virtual System.String getUserAgent()
        {
            // Reads the value setHeaderProps stored; the name was lowercased there, so
            // "user-agent" matches any casing the client sent.
            return getString("http_headers:user-agent");
        }
        
        /// <summary> Get the user agent of the client making this request static method to
        /// get around problems caused by nk interface not extending
        /// HTTPAgentRequest
        /// 
        /// </summary>
        /// <value> HTTP user agent
        /// 
        /// </value>
        public static System.String getUserAgent(AgentRequest request)
        {
            return request.getString("http_headers:user-agent");
        }
        
        /// <summary>Get the value corresponding to the specified HTTP request header</summary>
        public virtual System.String getRequestHeader(System.String key)
        {
            // Lowercased to match the names stored by parseHTTPRequestHeaders, so "User-Agent" and
            // "USER-AGENT" find the same value.
            key = key.ToLower();
            return getString("http_headers:" + key);
        }
        
        /// <summary> Get all the request headers</summary>
        public virtual Props getAllRequestHeaders()
        {
            // Wraps the container stored by setHeaderProps under "http_headers" in a new Props.
            return new Props((com.belrovex.props.IPropsContainer) getProperty("http_headers"));
        }
        
        /// <summary> Get the underlying Socket object</summary>
        public Socket getUnderlyingSocket()
        {
            // Returns whatever was stored under this key by the constructors that take a socket.
            return (Socket) getProperty("internal_underlying_socket");
        }
        
        /// <summary> Detect Browsing Software</summary>
        public virtual void  detectBrowsers()
        {
            // Each test is independent and case-sensitive. It only sets flags to true and never
            // clears one, so several flags can be set at once. For example, "Mozilla/4.0
            // (compatible; MSIE 6.0; Windows NT 5.1)" sets compatible, windows, windows_nt,
            // windows_xp and msie (version "6.0"), but not mozilla.
            System.String u_agent = this.getUserAgent();
        
            if (u_agent.IndexOf("compatible") >= 0)
            {
                setBoolean("compatible_browser", true);
            }
            // "Win" is a substring of "Windows", so any of the Windows tests below also sets this
            // flag.
            if (((u_agent.IndexOf("Windows") >= 0)) || ((u_agent.IndexOf("Win") >= 0)))
            {
                setBoolean("windows_browser", true);
            }
            if (((((u_agent.IndexOf("Windows 95") >= 0)) || ((u_agent.IndexOf("Windows95") >= 0))) || ((u_agent.IndexOf("Win95") >= 0))) || ((u_agent.IndexOf("Win 95") >= 0)))
            {
                setBoolean("windows_95_browser", true);
            }
            if (((((u_agent.IndexOf("Windows 98") >= 0)) || ((u_agent.IndexOf("Windows98") >= 0))) || ((u_agent.IndexOf("Win98") >= 0))) || ((u_agent.IndexOf("Win 98") >= 0)))
            {
                setBoolean("windows_98_browser", true);
            }
            if (((((u_agent.IndexOf("Windows NT") >= 0)) || ((u_agent.IndexOf("WindowsNT") >= 0))) || ((u_agent.IndexOf("WinNT") >= 0))) || ((u_agent.IndexOf("Win NT") >= 0)))
            {
                setBoolean("windows_nt_browser", true);
            }
            // "Windows NT 5.0" also satisfies the NT test above, so windows_nt_browser is set
            // along with this flag.
            if (((u_agent.IndexOf("Windows 2000") >= 0)) || ((u_agent.IndexOf("Windows NT 5.0") >= 0)))
            {
                setBoolean("windows_2000_browser", true);
            }
            if (((u_agent.IndexOf("Windows XP") >= 0)) || ((u_agent.IndexOf("Windows NT 5.1") >= 0)))
            {
                setBoolean("windows_xp_browser", true);
            }
            if (((((u_agent.IndexOf("Macintosh") >= 0)) || ((u_agent.IndexOf("Mac OS") >= 0))) || ((u_agent.IndexOf("Mac_PowerPC") >= 0))))
            {
                setBoolean("macintosh_browser", true);
            }
            if (u_agent.IndexOf("Mac OS X") >= 0)
            {
                setBoolean("macosx_browser", true);
            }
            if (u_agent.IndexOf("Linux") >= 0)
            {
                setBoolean("linux_browser", true);
            }
            if (u_agent.IndexOf("X11") >= 0)
            {
                setBoolean("x11_browser", true);
            }
            if (((u_agent.IndexOf("PPC") >= 0)) || ((((u_agent.IndexOf("PowerPC") >= 0)) || ((u_agent.IndexOf("Power Macintosh") >= 0)))))
            {
                setBoolean("ppc_browser", true);
            }
            if (u_agent.IndexOf("MSIE") >= 0)
            {
                // 5 skips "MSIE" and the following space. The version runs to the next ';', or to
                // the end. Example: "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)" gives "6.0".
                int start = u_agent.IndexOf("MSIE") + 5;
                int end = u_agent.IndexOf(';', start);
                if (end == - 1)
                    end = u_agent.Length;
                setProperty("msie_version", u_agent.Substring(start, (end) - (start)));
                setBoolean("msie_browser", true);
            }
            // Agents that include "compatible" are left out of the Mozilla branch even though they
            // start with "Mozilla".
            if (u_agent.StartsWith("Mozilla") && u_agent.IndexOf("compatible") == - 1)
            {
                // The version is the text between the first '/' and the next space, or the end.
                // For example, "Mozilla/5.0 (X11; Linux)" gives "5.0".
                int start = u_agent.IndexOf('/') + 1;
                int end = u_agent.IndexOf(' ', start);
                if (end == - 1)
                    end = u_agent.Length;
                setProperty("mozilla_version", u_agent.Substring(start, (end) - (start)));
                setBoolean("mozilla_browser", true);
            }
        }
        
        /// <summary>
        /// Decides the header on the first output. Text starting with "HTTP" is taken as the
        /// caller's own status line: for "HTTP/1.1 404 Not Found\r\n" the spaces at 8 and 12 give
        /// returnVal "404". Any other first text makes this method emit a generated header block
        /// ahead of it, through the same path the text will take.
        /// </summary>
        protected internal virtual void  handleResponseHeader(System.String s)
        {
            if (!headerSent && !headerSending)
            {
                if (s.StartsWith("HTTP"))
                {
                    headerSending = true;
                    try
                    {
                        int index1 = s.IndexOf(" ");
                        int index2 = s.IndexOf(" ", index1 + 1);
                        // Without a second space the code runs to the end, so "HTTP/1.0 204" gives
                        // "204".
                        if (index2 == - 1)
                        {
                            index2 = s.Length;
                        }
                        returnVal = s.Substring(index1 + 1, (index2) - (index1 + 1));
                    }
                    catch (System.ArgumentException)
                    {
                        // do nothing
                    }
                }
                else
                {
                    System.String headers = createResponseHeaders();
                    returnVal = "200";
                    if (bufferOutput)
                    {
                        dataBuffer.Append(headers);
                    }
                    else if (byteWiseWriting)
                    {
                        writeData(StringTools.ToByteArray(headers));
                    }
                    else
                    {
                        base.print(headers);
                    }
                    // The generated block already ends with a blank line, so headerSending is
                    // never set in this branch.
                    headerSent = true;
                }
            }
        }
        
        /// <summary>
        /// Acts only while a caller-written header is in progress. It marks the header complete
        /// when one chunk holds a blank line, or when a chunk whose only newline is at its end is
        /// followed by one starting with "\n" or "\r\n". For example, println("HTTP/1.1 200 OK")
        /// sets newline, and a following println("") completes the header.
        /// </summary>
        protected internal virtual void  updateFlags(System.String s)
        {
            if (headerSending)
            {
                int n = s.Length;
                if (!newline && s.IndexOf("\n") == n - 1)
                {
                    if (s.IndexOf("\n\n") == n - 2 || s.IndexOf("\n\r\n") == n - 3)
                    {
                        headerSending = false;
                        headerSent = true;
                    }
                    else
                    {
                        newline = true;
                    }
                }
                else if (newline)
                {
                    if (s.StartsWith("\n") || s.StartsWith("\r\n"))
                    {
                        headerSending = false;
                        headerSent = true;
                    }
                }
                if (!headerSent)
                {
                    if (s.IndexOf("\n\n") != - 1 || s.IndexOf("\r\n\r\n") != - 1)
                    {
                        headerSending = false;
                        headerSent = true;
                    }
                }
            }
        }
        
        public override void  print(System.String s)
        {
            // Must run before the write so that a generated header block precedes the first text.
            handleResponseHeader(s);
            if (bufferOutput)
            {
                dataBuffer.Append(s);
            }
            else if (!isHeadReq || headerSending)
            {
                if (isHeadReq)
                {
                    // Cuts a HEAD chunk just after its blank line: "HTTP/1.1 200 OK\r\n\r\nbody"
                    // is written as "HTTP/1.1 200 OK\r\n\r\n".
                    if (s.IndexOf("\r\n\r\n") != - 1)
                    {
                        s = s.Substring(0, (s.IndexOf("\r\n\r\n") + 4) - (0));
                        headerSent = true;
                        headerSending = false;
                    }
                    else if (s.IndexOf("\n\n") != - 1)
                    {
                        s = s.Substring(0, (s.IndexOf("\n\n") + 2) - (0));
                        headerSent = true;
                        headerSending = false;
                    }
                    else if (newline && headerSending && s.StartsWith("\n"))
                    {
                        s = "\n";
                        headerSent = true;
                        headerSending = false;
                    }
                }
                    
                if (byteWiseWriting)
                {
                    writeData(StringTools.ToByteArray(s));
                }
                else
                {
                    base.print(s);
                }
            }
            // Runs after the write, so the chunk that ends the header is still sent before the
            // flags change.
            updateFlags(s);
        }
        
        public override void  println(System.String s)
        {
            // Receives the text with its newline, so a status line printed without one still
            // starts with "HTTP" and a bare println("") still counts as a line.
            handleResponseHeader(s + "\n");
            if (bufferOutput)
            {
                dataBuffer.Append(s);
                dataBuffer.Append("\n");
            }
            else if (!isHeadReq || headerSending)
            {
                if (isHeadReq)
                {
                    if (s.IndexOf("\r\n\r\n") != - 1)
                    {
                        // +3 stops before the last "\n", which the write appends.
                        s = s.Substring(0, (s.IndexOf("\r\n\r\n") + 3) - (0));
                        headerSent = true;
                        headerSending = false;
                    }
                    else if (s.IndexOf("\n\n") != - 1)
                    {
                        // +1 keeps the first "\n" of the pair; the write appends the second one.
                        s = s.Substring(0, (s.IndexOf("\n\n") + 1) - (0));
                        headerSent = true;
                        headerSending = false;
                    }
                    else if (newline && headerSending && s.StartsWith("\n"))
                    {
                        headerSent = true;
                        headerSending = false;
                        // The blank line completes a header split across writes; an empty string
                        // is written, so only the appended "\n" goes out.
                        s = "";
                    }
                }
                if (byteWiseWriting)
                {
                    writeData(StringTools.ToByteArray(s + "\n"));
                }
                else
                {
                    base.println(s);
                }
            }
            updateFlags(s + "\n");
        }
        
        public override void  println()
        {
            handleResponseHeader("\n");
            if (bufferOutput)
            {
                dataBuffer.Append("\n");
            }
            else if (!isHeadReq || headerSending)
            {
                // Writes through writeData even when byteWiseWriting is off.
                writeData(StringTools.ToByteArray("\n"));
            }
            updateFlags("\n");
        }
        
        public virtual void  addCookie(System.String cookieData)
        {
            if (myCookies == null)
            {
                // Created on first use as a synchronized list, so concurrent addCookie calls do
                // not corrupt it.
                myCookies = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList(10));
            }
            // Queued values only appear in a generated header block, so cookies added after the
            // first output, or when the caller writes its own header, are never sent.
            myCookies.Add(cookieData);
        }
        
        public virtual System.String getSessionID()
        {
            // The first ID found is cached and returned by later calls of either overload,
            // whatever cookie name they pass.
            if (sessionID == null)
            {
                Props cookies = Cookies;
                if (cookies.hasProperty("session_id"))
                {
                    sessionID = cookies.getString("session_id");
                }
            }
            return sessionID;
        }
        
        public virtual System.String getSessionID(System.String cookieName)
        {
            if (sessionID == null)
            {
                Props cookies = Cookies;
                if (cookies.hasProperty(cookieName))
                {
                    sessionID = cookies.getString(cookieName);
                }
            }
            return sessionID;
        }
        
        public virtual bool setSessionCookie(SessionManagerInterface sessionManager)
        {
            // Returns true only when the session cookie is present and the session manager has
            // Props for that ID. The queued value looks like "session_id=abc; expires=...;
            // path=/", with each optional part present only when the session Props has it.
            bool done = false;
            System.String session_id = getSessionID();
            if (session_id != null)
            {
                Props p = sessionManager.getSessionProps(session_id);
                if (p != null)
                {
                    System.String cookieData = "session_id=" + session_id;
                    if (p.hasProperty("expires"))
                    {
                        cookieData = cookieData + "; expires=" + p.getString("expires");
                    }
                    if (p.hasProperty("path"))
                    {
                        cookieData = cookieData + "; path=" + p.getString("path");
                    }
                    addCookie(cookieData);
                    done = true;
                }
            }
            return done;
        }
        
        public virtual bool setSessionCookie(SessionManagerInterface sessionManager, System.String cookieName)
        {
            bool done = false;
            // Same as the overload above, but the cookie name both locates the ID and prefixes the
            // Set-Cookie value.
            System.String session_id = getSessionID(cookieName);
            if (session_id != null)
            {
                Props p = sessionManager.getSessionProps(session_id);
                if (p != null)
                {
                    System.String cookieData = cookieName + "=" + session_id;
                    if (p.hasProperty("expires"))
                    {
                        cookieData = cookieData + "; expires=" + p.getString("expires");
                    }
                    if (p.hasProperty("path"))
                    {
                        cookieData = cookieData + "; path=" + p.getString("path");
                    }
                    addCookie(cookieData);
                    done = true;
                }
            }
            return done;
        }

        /// <summary>
        /// Serializes clientCookies as "name=value;" per entry, e.g. "a=1;b=2;", in key enumeration
        /// order. It returns "" when clientCookies is null or empty, and does not read the Cookies
        /// property.
        /// </summary>
        public System.String getCookieString()
        {
            System.Text.StringBuilder retbuffer = new System.Text.StringBuilder();
            if (clientCookies!=null && clientCookies.Keys.Count>0)
            {
               System.String key;
               System.String value_Renamed;
               System.Collections.IEnumerator eKeys = clientCookies.Keys.GetEnumerator();
               while(eKeys.MoveNext())
               {
                  key = (System.String) eKeys.Current;
                  value_Renamed=clientCookies.getString(key);
                  retbuffer.Append(key + "=" + value_Renamed + ";");
               }
            }
            return retbuffer.ToString();
        }
        private System.String createResponseHeaders()
        {
            // Header block for responses the caller did not start with a status line. Content-Type
            // defaults to text/html, and Date is the current time in the GMT form of RFC 1123.
            System.String CRLF = "\r\n";
            System.Text.StringBuilder response_headers = new System.Text.StringBuilder();
            bool set_keep_alive = false;
            response_headers.Append(defaultResponse);
            if (hasProperty("content_type"))
            {
                response_headers.Append("Content-Type: ");
                response_headers.Append(getString("content_type"));
                response_headers.Append(CRLF);
            }
            else
            {
                response_headers.Append("Content-Type: " + "text/html" + CRLF);
            }
            if (myCookies != null)
            {
                for (int i = 0; i < myCookies.Count; i++)
                {
                    response_headers.Append("Set-Cookie: " + myCookies[i] + CRLF);
                }
            }
            response_headers.Append("Date: " + System.DateTime.UtcNow.ToString("r") + CRLF);
            // Keep-Alive is offered only in buffered mode, and only when both keep-alive
            // properties exist and the request's first "connection" value, lowercased and trimmed,
            // equals "keep-alive" exactly. In that mode close inserts Content-Length.
            if (bufferOutput)
            {
                if ((hasProperty("__CONNECTION_KEEP_ALIVE")) && (hasProperty("__KEEP_ALIVE_FIELD")))
                {
                    System.String request = getString("request").ToLower();
                    int pos = request.IndexOf("connection");
                    if (pos != - 1)
                    {
                        pos = request.IndexOf(":", pos);
                        if (pos != - 1)
                        {
                            request = request.Substring(pos + 1);
                            pos = request.IndexOf("\n");
                            if (pos != - 1)
                            {
                                request = request.Substring(0, (pos) - (0)).Trim();
                                set_keep_alive = request.Equals("keep-alive");
                                if (set_keep_alive)
                                {
                                    response_headers.Append(getString("__KEEP_ALIVE_FIELD") + CRLF);
                                    response_headers.Append("Connection: Keep-Alive" + CRLF);
                                }
                                else
                                {
                                    // The client asked for something other than keep-alive, so the
                                    // flag is removed from this request.
                                    removeProperty("__CONNECTION_KEEP_ALIVE");
                                }
                            }
                        }
                    }
                }
            }
            if (!set_keep_alive)
            {
                response_headers.Append("Connection: close" + CRLF);
            }
            // The blank line that ends the block; print and close look for it.
            response_headers.Append(CRLF);
            return response_headers.ToString();
        }
        
        public virtual void  close()
        {
            System.Object tempObject;
            // Locks this object so two close calls cannot send the same buffer at once.
            System.Threading.Monitor.Enter(tempObject = this);
            try
            {
                if (bufferOutput)
                {
                    System.String buffer = dataBuffer.ToString();
                    // Buffered output starting with a status line gets a Content-Length line added
                    // after that first line unless the header block already has one. The length
                    // counts the characters after the blank line. For "HTTP/1.1 200
                    // Ok\r\nContent-Type: text/html\r\n\r\nhello" the separator is at 40, so the
                    // body starts at 44 and the length is 5.
                    if (buffer.StartsWith("HTTP/"))
                    {
                        bool crlf = true;
                        int pos = buffer.IndexOf("\r\n\r\n");
                        if (pos == - 1)
                        {
                            pos = buffer.IndexOf("\n\n");
                            crlf = false;
                        }
                        if (pos != - 1)
                        {
                            pos += 4;
                            int eol = buffer.IndexOf("\r\n");
                            if (!crlf)
                            {
                                // The "\n\n" form ends 2 characters earlier than the CRLF form,
                                // and its first line ends at "\n". The inserted line still uses
                                // "\r\n".
                                pos -= 2;
                                eol = buffer.IndexOf("\n");
                            }
                            if (buffer.Substring(0, (pos) - (0)).ToLower().IndexOf("content-length:") == - 1)
                            {
                                int contentLength = buffer.Length - pos;
                                System.String beforHeaderEnds = buffer.Substring(0, (eol) - (0));
                                System.String afterHeaderEnds = buffer.Substring(eol + 2);
                                if (!crlf)
                                {
                                    afterHeaderEnds = buffer.Substring(eol + 1);
                                }
                                buffer = beforHeaderEnds + "\r\nContent-Length: " + contentLength + "\r\n" + afterHeaderEnds;
                            }
                        }
                        // A HEAD reply is cut after the blank line; the Content-Length added above
                        // still reflects the body that is dropped.
                        if (isHeadReq)
                        {
                            if (crlf)
                            {
                                pos = buffer.IndexOf("\r\n\r\n");
                            }
                            else
                            {
                                pos = buffer.IndexOf("\n\n");
                            }
                            if (pos != - 1)
                            {
                                buffer = buffer.Substring(0, pos + (crlf ? 4 : 2));
                            }
                        }
                    }
                    if (byteWiseWriting)
                    {
                        writeData(StringTools.ToByteArray(buffer));
                    }
                    else
                    {
                        // Sends the buffer 1024 characters at a time, flushing after each step.
                        // Stream errors here reach the caller, unlike in writeData.
                        while (buffer.Length > 0)
                        {
                            if (buffer.Length > OUTPUT_BLOCK_SIZE)
                            {
                                byte[] tempByteArray = StringTools.ToByteArray(buffer.Substring(0, (OUTPUT_BLOCK_SIZE) - (0)));
                                OutputStream.Write(tempByteArray, 0, tempByteArray.Length);
                                OutputStream.Flush();
                                buffer = buffer.Substring(OUTPUT_BLOCK_SIZE);
                            }
                            else
                            {
                                byte[] tempByteArray2 = StringTools.ToByteArray(buffer);
                                OutputStream.Write(tempByteArray2, 0, tempByteArray2.Length);
                                OutputStream.Flush();
                                buffer = "";
                            }
                        }
                    }
                    // Later prints go straight to the stream, and another close sends nothing
                    // again.
                    bufferOutput = false;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(tempObject);
            }
        }
        
        /// <summary>
        /// Writes and flushes one byte at a time. An IOException or ObjectDisposedException is
        /// printed to the console and ends the loop, so the remaining bytes are dropped without the
        /// caller being told.
        /// </summary>
        private void  writeData(byte[] data)
        {
            try
            {
                for (int i = 0; i < data.Length; i++)
                {
                    OutputStream.WriteByte(data[i]);
                    OutputStream.Flush();
                }
            }
            catch (System.IO.IOException ioe)
            {
                System.Console.WriteLine(ioe.Message + "\n" + ioe.StackTrace);
            }
            catch (System.ObjectDisposedException ode)
            {
                System.Console.WriteLine(ode.Message + "\n" + ode.StackTrace);
            }
        }
    }
}
