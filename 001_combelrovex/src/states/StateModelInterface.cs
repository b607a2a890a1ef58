/*
 * Declares a named state that exposes read-only arrays of its commands and its transitions.
 */
namespace com.belrovex.states
{
	public interface StateModelInterface
	{
		CommandInterface[] Commands	{
			get;
		}
		
		string Name	{
			get;
		}

		TransitionInterface[] Transitions {
			get;
		}
    }
}
