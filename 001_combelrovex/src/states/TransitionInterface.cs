/*
 * Declares a named transition whose parameterless execute method returns a string.
 */
namespace com.belrovex.states
{
	public interface TransitionInterface
	{
		string Name {
			get;
		}

		string execute();
	}
}
