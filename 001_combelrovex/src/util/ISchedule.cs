/*
 * Declares a schedule that computes the next DateTime from a start date, takes its data as a
 * string, and reports validity and a long maximum latency.
 */
using System;

namespace com.belrovex.util
{
	public interface ISchedule
	{
		long MaximumLatency {
			get;
		}

		string ScheduleData {
			set;
		}

		string ScheduleString	{
			get;
		}

		DateTime getNextDate(DateTime startDate);
		
		bool isValid();
	}
}
