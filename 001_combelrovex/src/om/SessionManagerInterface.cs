using com.belrovex.props;

namespace com.belrovex.om
{
	/// <summary>Interfaces with systems which manage sessions</summary>
	public interface SessionManagerInterface
	{
		/// <summary>Create a new session</summary>
		/// <returns>This session's ID</returns>
		string createSession();
		
		/// <summary>Gets a session's properties</summary>
		/// <param name="sessionID">Session ID to get props for</param>
		/// <returns>Session's properties or null if the session does not exist</returns>
		Props getSessionProps(string sessionID);
		
		/// <summary>Destorys a specific session</summary>
		/// <param name="sessionID">Session ID to destroy</param>
		/// <returns>True if successful, false if not</returns>
		bool destroySession(string sessionID);
	} //end interface
} //end package
