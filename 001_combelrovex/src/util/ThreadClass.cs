using System.Threading;

namespace com.belrovex.util
{
	/// <summary>
	/// A thread that runs either the ThreadStart it is given or its own Run, which subclasses
	/// override. The thread is a background thread, so it does not keep the process alive.
	/// </summary>
	public class ThreadClass : IThreadRunnable
	{
		private Thread thread;

		public ThreadClass()
		{
			thread = new Thread(new ThreadStart(Run));
			thread.IsBackground = true;
		}

		public ThreadClass(ThreadStart start)
		{
			thread = new Thread(start);
			thread.IsBackground = true;
		}

		public virtual void Run()
		{
		}

		public virtual void Start()
		{
			thread.Start();
		}

		public virtual void Interrupt()
		{
			thread.Interrupt();
		}

		public bool IsAlive
		{
			get
			{
				return thread.IsAlive;
			}
		}

		public string Name
		{
			get
			{
				return thread.Name;
			}

			set
			{
				thread.Name = value;
			}
		}

		public ThreadPriority Priority
		{
			get
			{
				return thread.Priority;
			}

			set
			{
				thread.Priority = value;
			}
		}
	}
}
