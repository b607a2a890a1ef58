using com.belrovex.util;

namespace com.belrovex.nk
{
	/// <summary>
	/// An agent woken by the Scheduler on the schedule in its "schedule" property. start schedules
	/// it and stop unschedules it; subclasses write wakeup. Schedule change listeners are not
	/// supported.
	/// </summary>
	public abstract class ScheduledAgent : Agent, ISchedulable
	{
		protected internal Schedule schedule;

		public virtual ISchedule Schedule
		{
			get
			{
				return schedule;
			}
		}

		public override void start()
		{
			scheduleTheAgent();
		}

		public override void stop()
		{
			Scheduler.SchedulerService.unschedule(this);
		}

		/// <summary>
		/// Throws when the "schedule" property does not parse.
		/// </summary>
		public virtual void scheduleTheAgent()
		{
			schedule = new Schedule(getString("schedule"));
			if (!Scheduler.SchedulerService.schedule(this))
				throw new System.SystemException("Invalid schedule \"" + getString("schedule") + "\"");
		}

		public virtual bool addScheduleChangeListener(IScheduleChangeListener l)
		{
			return false;
		}

		public virtual bool removeScheduleChangeListener(IScheduleChangeListener l)
		{
			return false;
		}

		public abstract void wakeup();
	}
}
