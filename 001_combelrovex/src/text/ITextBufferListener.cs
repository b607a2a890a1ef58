/*
 * Declares two callbacks that receive an ITextBuffer plus two integers: start and end, or start
 * and offset.
 */
namespace com.belrovex.text
{
	public interface ITextBufferListener
	{
		void textChanged(ITextBuffer b, int start, int end);
		
		void textMoved(ITextBuffer b, int start, int offset);
	}
}
