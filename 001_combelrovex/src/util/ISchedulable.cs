/*
 * Declares an item with a read-only ISchedule, bool-returning add and remove of change listeners,
 * and a wakeup method.
 */
namespace com.belrovex.util
{
	public interface ISchedulable
	{
		ISchedule Schedule {
			get;
		}

		bool addScheduleChangeListener(IScheduleChangeListener l);
		
		bool removeScheduleChangeListener(IScheduleChangeListener l);
		
		void wakeup();
	}
}
