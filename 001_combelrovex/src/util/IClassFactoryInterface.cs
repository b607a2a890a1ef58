/*
 * Declares creating an object from a class name given as a string.
 */
namespace com.belrovex.util
{
	public interface IClassFactoryInterface
	{
		object createInstance(string classname);
	}
}
