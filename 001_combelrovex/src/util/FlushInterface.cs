/*
 * Declares one parameterless flush method with no return value.
 */
namespace com.belrovex.util
{
	public interface FlushInterface
	{
		void flush();
	}
}
