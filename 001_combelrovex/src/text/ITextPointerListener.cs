/*
 * Declares a callback that receives the TextPointer that changed.
 */
namespace com.belrovex.text
{
	public interface ITextPointerListener
	{
		void textPointerChanged(TextPointer p);
	}
}
