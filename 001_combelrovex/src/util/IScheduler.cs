/*
 * Declares adding and removing an ISchedulable, with each outcome reported as a bool.
 */
namespace com.belrovex.util
{
	public interface IScheduler
	{
		bool schedule(ISchedulable s);
		
		bool unschedule(ISchedulable s);
	}
}
