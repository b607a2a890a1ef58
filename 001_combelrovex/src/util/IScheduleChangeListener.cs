/*
 * Declares a callback that receives the ISchedulable whose schedule changed.
 */
namespace com.belrovex.util
{
	public interface IScheduleChangeListener
	{
		void scheduleChanged(ISchedulable schedule);
	}
}
