/*
 * Carries which SMTP step failed as an integer code plus an optional detail object, and turns both
 * into text. Emailer catches it around sending one message and resets the session instead of
 * giving up the connection.
 */
namespace com.belrovex.email
{
	
	[System.Serializable]
	public class ESMTPException:System.SystemException
	{
		/// <summary>
		/// These are the command codes stored in Type. Each value is distinct, and ToString maps
		/// each one back to its command name.
		/// </summary>
		public const int CONNECT = 2;
		public const int HELO = 3;
		public const int EHLO = 5;
		public const int FROM = 7;
		public const int TO = 11;
		public const int DATA = 13;
		public const int RSET = 17;
		public const int AUTH = 20;
		public const int EXPN = 19;
		public const int VRFY = 23;
		public const int NOOP = 29;
		public const int QUIT = 31;
		private int type;
		
		/// <summary>
		/// This is null when the one-argument constructor is used, and ToString appends it only
		/// when it is non-null.
		/// </summary>
		private object info;
		public virtual int Type
		{
			get
			{
				return type;
			}
			
		}
		public virtual object Info
		{
			get
			{
				return info;
			}
			
		}
		public ESMTPException(int type)
		{
			this.type = type;
		}
		
		public ESMTPException(int type, object info)
		{
			this.type = type;
			this.info = info;
		}
		
		public override string ToString()
		{
			string text_Renamed = "ESMTPException ";
			// A code outside the listed constants matches no case, so the text is just the prefix
			// plus any info: type 4 with no info gives "ESMTPException ".
			switch (type)
			{
				
				case CONNECT: 
					text_Renamed = text_Renamed + "CONNECT (" + CONNECT + ")";
					break;
				
				case HELO: 
					text_Renamed = text_Renamed + "HELO (" + HELO + ")";
					break;
				
				case EHLO: 
					text_Renamed = text_Renamed + "EHLO (" + EHLO + ")";
					break;
				
				case FROM: 
					text_Renamed = text_Renamed + "FROM (" + FROM + ")";
					break;
				
				case TO: 
					text_Renamed = text_Renamed + "TO (" + TO + ")";
					break;
				
				case DATA: 
					text_Renamed = text_Renamed + "DATA (" + DATA + ")";
					break;
				
				case RSET: 
					text_Renamed = text_Renamed + "RSET (" + RSET + ")";
					break;
				
				case AUTH: 
					text_Renamed = text_Renamed + "AUTH (" + AUTH + ")";
					break;
				
				case EXPN: 
					text_Renamed = text_Renamed + "EXPN (" + EXPN + ")";
					break;
				
				case VRFY: 
					text_Renamed = text_Renamed + "VRFY (" + VRFY + ")";
					break;
				
				case NOOP: 
					text_Renamed = text_Renamed + "NOOP (" + NOOP + ")";
					break;
				
				case QUIT: 
					text_Renamed = text_Renamed + "QUIT (" + QUIT + ")";
					break;
				}
			if (info != null)
				text_Renamed += "; info: " + info;
			return text_Renamed;
		}
	}
}
