/*
 * Declares editable text with index-range reads and deletes, insertion, appending, indexOf and
 * prevIndexOf character searches from a start index, ITextFinder searches that return a TextRange,
 * and change listeners.
 */
namespace com.belrovex.text
{
	public interface ITextBuffer
	{
		string Text {
			get; set;
		}

		int Length
		{
			get;
		}
		
		void append(string str);
		
		void addTextBufferListener(ITextBufferListener l);
		
		void delete(int fromIndex, int toIndex);
		
		TextRange findText(int fromIndex, ITextFinder textFinder);
		
		string getText(int fromIndex, int toIndex);
		
		int indexOf(char ch, int fromIndex);
		
		void insertText(string str, int atIndex);
		
		int prevIndexOf(char ch, int fromIndex);
		
		void removeTextBufferListener(ITextBufferListener l);
	}
}
