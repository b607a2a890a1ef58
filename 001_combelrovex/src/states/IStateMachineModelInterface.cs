/*
 * Declares a named model that returns a StateModelInterface for a given state name.
 */
namespace com.belrovex.states
{
	public interface IStateMachineModelInterface
	{
		string Name{get;}

		StateModelInterface getStateModel(string stateName);
	}
}
