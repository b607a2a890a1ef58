/*
 * Declares a named command with a parameterless void execute method.
 */
namespace com.belrovex.states
{
	public interface CommandInterface
	{
		string Name{get;}
		
		void execute();
	}
}
