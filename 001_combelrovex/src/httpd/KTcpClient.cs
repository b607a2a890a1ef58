/*
 * A TcpClient that can take over an already connected Socket through setSock, which also records
 * the peer's IP address as text.
 */
namespace com.belrovex.httpd
{
	using System;
    using System.Net.Sockets;
	
	public class KTcpClient: TcpClient
	{
        /// <summary>
        /// Null until setSock runs.
        /// </summary>
        private string remIPAddr = null;

		public KTcpClient()
		{
		}

        public System.String getRemoteIPAddrStr()
        {
            return remIPAddr;
        }

        public System.Net.Sockets.Socket getSock()
        {
            return Client;
        }

        public void setSock(System.Net.Sockets.Socket s)
        {
            this.Client = s;
            remIPAddr = ((System.Net.IPEndPoint)s.RemoteEndPoint).Address.ToString();
        }
	}
}
