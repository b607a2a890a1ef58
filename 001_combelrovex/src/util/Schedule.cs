using System;
using System.Text.RegularExpressions;

namespace com.belrovex.util
{
	/// <summary>
	/// A daily schedule read from text such as "between 0:0:0-23:59:59 every 5m": the times are
	/// the window's start plus whole intervals, inside the window, on each day. Interval units are
	/// s, m and h.
	/// </summary>
	public class Schedule : ISchedule
	{
		private static readonly Regex SCHEDULE_PATTERN = new Regex(
			@"^\s*between\s+(\d+):(\d+):(\d+)\s*-\s*(\d+):(\d+):(\d+)\s+every\s+(\d+)\s*([smh])\s*$",
			RegexOptions.IgnoreCase);

		protected internal string scheduleString;
		protected internal bool valid;
		protected internal TimeSpan windowStart;
		protected internal TimeSpan windowEnd;
		protected internal TimeSpan interval;

		public Schedule(string scheduleData)
		{
			ScheduleData = scheduleData;
		}

		/// <summary>
		/// The interval in milliseconds: a wakeup later than that has missed its time.
		/// </summary>
		public virtual long MaximumLatency
		{
			get
			{
				return (long) interval.TotalMilliseconds;
			}
		}

		public virtual string ScheduleData
		{
			set
			{
				scheduleString = value;
				Match m = SCHEDULE_PATTERN.Match(value == null ? "" : value);
				valid = false;
				if (!m.Success)
					return;
				int[] n = new int[7];
				for (int i = 0; i < 7; i++)
					if (!Int32.TryParse(m.Groups[i + 1].Value, out n[i]))
						return;
				windowStart = new TimeSpan(n[0], n[1], n[2]);
				windowEnd = new TimeSpan(n[3], n[4], n[5]);
				switch (m.Groups[8].Value.ToLower())
				{
					case "s":
						interval = TimeSpan.FromSeconds(n[6]);
						break;
					case "m":
						interval = TimeSpan.FromMinutes(n[6]);
						break;
					default:
						interval = TimeSpan.FromHours(n[6]);
						break;
				}
				valid = interval.Ticks > 0 && windowStart.TotalDays < 1 && windowEnd.TotalDays < 1;
			}
		}

		public virtual string ScheduleString
		{
			get
			{
				return scheduleString;
			}
		}

		/// <summary>
		/// The first time on this schedule after startDate, or DateTime.MaxValue for a schedule
		/// that did not parse.
		/// </summary>
		public virtual DateTime getNextDate(DateTime startDate)
		{
			if (!valid)
				return DateTime.MaxValue;
			DateTime start = startDate.Date + windowStart;
			if (startDate < start)
				return start;
			long steps = (startDate - start).Ticks / interval.Ticks + 1;
			DateTime next = start.AddTicks(steps * interval.Ticks);
			if (next <= startDate.Date + windowEnd)
				return next;
			return start.AddDays(1);
		}

		public virtual bool isValid()
		{
			return valid;
		}

		public override string ToString()
		{
			return scheduleString;
		}
	}
}
