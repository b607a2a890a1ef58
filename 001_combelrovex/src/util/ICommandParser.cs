/*
 * Declares parsing a command string into a string result, and attaching another parser under a
 * command string.
 */
namespace com.belrovex.util
{
	public interface ICommandParser
	{
		void addCommandParser(string command, ICommandParser parser);

		string parseCommand(string command);
	}
}
