/*
 * Checks the timed side of the kernel: a session reaper started from agent configuration, parsing
 * and next-time calculation of "between ... every ..." schedules, the scheduler service's handling
 * of a wakeup that throws and of unscheduling, and an agent whose schedule text cannot be parsed.
 * The Kernel helper starts agents with reports recorded; the scheduler test swaps
 * NK.DefaultReporter itself and restores it afterwards.
 */
using System;
using System.Threading;
using com.belrovex.nk;
using com.belrovex.om;
using com.belrovex.util;
using Xunit;

namespace Belrovex.Tests
{
	public class SchedulerTests
	{
		[Fact]
		public void ReaperRemovesIdleSessionsAndKeepsReadOnes()
		{
			// The reaper runs every second and treats sessions idle longer than 300 ms as expired.
			using (Kernel k = new Kernel(
				"<agent class='com.belrovex.om.ObjectManager' name='om'/>" +
				"<agent class='com.belrovex.om.SessionManager' name='sm'/>" +
				"<agent class='com.belrovex.om.SessionReaper' name='reaper' schedule='between 0:0:0-23:59:59 every 1s' session_timeout_ms='300'/>"))
			{
				SessionManagerInterface sm = SessionManager.DefaultSessionManager;
				string idle = sm.createSession();
				string busy = sm.createSession();
				IObjectManager om = ObjectManager.GetDefaultObjectManager();
				// Polls for up to 50 × 100 ms = 5 s until the idle session is gone, reading the
				// busy session on each pass so its idle time stays near 100 ms.
				for (int i = 0; i < 50 && om.getObject(new ObjectID("props_session", idle)) != null; i++)
				{
					Thread.Sleep(100);
					sm.getSessionProps(busy);
				}
				Assert.Null(om.getObject(new ObjectID("props_session", idle)));
				Assert.NotNull(sm.getSessionProps(busy));
				// Only the idle session is reaped, leaving one active.
				Assert.Contains("Sessions reaped: 1 (1 active)", k.reporter.Text);
			}
		}

		[Fact]
		public void ScheduleFindsTheNextTimeInsideTheWindowOrOnTheNextDay()
		{
			Schedule s = new Schedule("between 8:0:0-17:0:0 every 90m");
			Assert.True(s.isValid());
			// With a 90-minute step from 8:00, slots fall at 8:00, 9:30, 11:00, 12:30, 14:00,
			// 15:30 and 17:00; a time before the window yields its start.
			Assert.Equal(new DateTime(2026, 1, 5, 8, 0, 0), s.getNextDate(new DateTime(2026, 1, 5, 3, 0, 0)));
			// 9:30 is itself a slot, yet 11:00 is returned, so the result is strictly later than
			// the given time.
			Assert.Equal(new DateTime(2026, 1, 5, 11, 0, 0), s.getNextDate(new DateTime(2026, 1, 5, 9, 30, 0)));
			Assert.Equal(new DateTime(2026, 1, 5, 15, 30, 0), s.getNextDate(new DateTime(2026, 1, 5, 14, 10, 0)));
			// 17:00, the window's end, still counts as a slot; after it the next date is 8:00 on
			// the following day.
			Assert.Equal(new DateTime(2026, 1, 5, 17, 0, 0), s.getNextDate(new DateTime(2026, 1, 5, 15, 30, 0)));
			Assert.Equal(new DateTime(2026, 1, 6, 8, 0, 0), s.getNextDate(new DateTime(2026, 1, 5, 17, 0, 0)));
			// Steps count from the window's start: with 10 s from midnight, the next after 0:00:01
			// is 0:00:10.
			Assert.Equal(new DateTime(2026, 1, 5, 0, 0, 10), new Schedule("between 0:0:0-23:59:59 every 10s").getNextDate(new DateTime(2026, 1, 5, 0, 0, 1)));
			Assert.Equal(new DateTime(2026, 1, 5, 6, 0, 0), new Schedule("between 0:0:0-23:59:59 every 6h").getNextDate(new DateTime(2026, 1, 5, 0, 0, 0)));
			// Text without a between window, or with a zero step, is not a valid schedule.
			Assert.False(new Schedule("every 5 minutes").isValid());
			Assert.False(new Schedule("between 0:0:0-23:59:59 every 0s").isValid());
		}

		/// <summary>Wakes every 50 ms; the first wakeup throws.</summary>
		class Counter : ISchedulable
		{
			/// <summary>
			/// Incremented with Interlocked because wakeup runs on a scheduler thread while the
			/// test polls the count.
			/// </summary>
			public int wakeups;
			class Every50ms : ISchedule
			{
				public long MaximumLatency { get { return 50; } }
				public string ScheduleData { set { } }
				public string ScheduleString { get { return "every 50ms"; } }
				/// <summary>
				/// Always 50 ms after the given time, with no window, so the counter should be
				/// woken repeatedly.
				/// </summary>
				public DateTime getNextDate(DateTime d) { return d.AddMilliseconds(50); }
				public bool isValid() { return true; }
			}
			public ISchedule Schedule { get { return new Every50ms(); } }
			public bool addScheduleChangeListener(IScheduleChangeListener l) { return false; }
			public bool removeScheduleChangeListener(IScheduleChangeListener l) { return false; }
			public void wakeup()
			{
				// Only the first call throws, so later wakeups show that one failure does not stop
				// the schedule.
				if (Interlocked.Increment(ref wakeups) == 1)
					throw new InvalidOperationException("first wakeup");
			}
		}

		[Fact]
		public void SchedulerKeepsWakingAfterAThrowAndStopsWhenUnscheduled()
		{
			RecordingReporter reporter = new RecordingReporter();
			IReporterInterface previous = NK.DefaultReporter;
			// The failure text is read from this reporter, and the previous one is restored in
			// finally for later tests.
			NK.DefaultReporter = reporter;
			try
			{
				Counter c = new Counter();
				Assert.True(Scheduler.SchedulerService.schedule(c));
				// Waits up to 100 × 20 ms = 2 s for three wakeups, that is, two after the throw.
				for (int i = 0; i < 100 && c.wakeups < 3; i++)
					Thread.Sleep(20);
				Assert.True(c.wakeups >= 3);
				Assert.Contains("wakeup failed first wakeup", reporter.Text);

				Assert.True(Scheduler.SchedulerService.unschedule(c));
				// The first sleep lets a wakeup already under way finish; after that the count
				// must hold still for 200 ms.
				Thread.Sleep(100);
				int after = c.wakeups;
				Thread.Sleep(200);
				Assert.Equal(after, c.wakeups);
				Assert.False(Scheduler.SchedulerService.unschedule(c));
			}
			finally
			{
				NK.DefaultReporter = previous;
			}
		}

		[Fact]
		public void ScheduledAgentWithAnUnparsableScheduleFails()
		{
			using (Kernel k = new Kernel("<agent class='com.belrovex.om.SessionReaper' name='reaper' schedule='sometimes'/>"))
			{
				// The Kernel still starts, but the controller of the agent with an unparsable
				// schedule ends in the "failed" state.
				Assert.Equal("failed", ((AgentControllerInterface) k.controllers[0]).Props.getString("current_state"));
			}
		}
	}
}
