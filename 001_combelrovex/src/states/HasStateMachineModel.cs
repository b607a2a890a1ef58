/*
 * Declares a type that exposes one IStateMachineModelInterface through a read-only property.
 */
namespace com.belrovex.states
{
	public interface HasStateMachineModel
	{
		IStateMachineModelInterface StateMachineModel{get;}

    }
}
