/*
 * Declares a parameterless Run method; SendEmailAgent passes its Run to a ThreadStart to start its
 * worker thread.
 */
namespace com.belrovex.util
{
	public interface IThreadRunnable
	{
		void Run();
	}
}
