using System;
using System.Collections;
using System.Threading;
using com.belrovex.util;

namespace com.belrovex.nk
{
	/// <summary>
	/// One background thread that calls each scheduled ISchedulable's wakeup at its schedule's next
	/// date. A wakeup that throws is reported, and the schedulable stays scheduled.
	/// </summary>
	public class Scheduler : IScheduler
	{
		private static Scheduler schedulerService;

		/// <summary>
		/// Each scheduled ISchedulable with the DateTime of its next wakeup.
		/// </summary>
		protected internal Hashtable nextDates = new Hashtable();
		protected internal ThreadClass thread;

		public static IScheduler SchedulerService
		{
			get
			{
				lock (typeof(Scheduler))
				{
					if (schedulerService == null)
						schedulerService = new Scheduler();
					return schedulerService;
				}
			}
		}

		public Scheduler()
		{
			thread = new ThreadClass(new ThreadStart(Run));
			thread.Name = "Scheduler";
			thread.Start();
		}

		/// <summary>
		/// False when s has no valid schedule.
		/// </summary>
		public virtual bool schedule(ISchedulable s)
		{
			ISchedule schedule = s.Schedule;
			if (schedule == null || !schedule.isValid())
				return false;
			lock (nextDates)
			{
				nextDates[s] = schedule.getNextDate(DateTime.Now);
				Monitor.PulseAll(nextDates);
			}
			return true;
		}

		/// <summary>
		/// Drops s from the schedule, so no further wakeup is planned for it; one that the scheduler
		/// has already taken due may still run. False when s was not scheduled.
		/// </summary>
		public virtual bool unschedule(ISchedulable s)
		{
			lock (nextDates)
			{
				bool scheduled = nextDates.ContainsKey(s);
				nextDates.Remove(s);
				Monitor.PulseAll(nextDates);
				return scheduled;
			}
		}

		protected internal virtual void Run()
		{
			while (true)
			{
				ISchedulable due = null;
				lock (nextDates)
				{
					DateTime first = DateTime.MaxValue;
					foreach (DictionaryEntry entry in nextDates)
					{
						if ((DateTime) entry.Value < first)
						{
							first = (DateTime) entry.Value;
							due = (ISchedulable) entry.Key;
						}
					}
					DateTime now = DateTime.Now;
					if (due == null || first > now)
					{
						double wait = due == null ? Int32.MaxValue : Math.Min((first - now).TotalMilliseconds + 1, Int32.MaxValue);
						Monitor.Wait(nextDates, (int) wait);
						continue;
					}
					nextDates[due] = due.Schedule.getNextDate(now > first ? now : first);
				}
				try
				{
					due.wakeup();
				}
				catch (Exception e)
				{
					NK.DefaultReporter.error(due, "wakeup failed", e);
				}
			}
		}
	}
}
