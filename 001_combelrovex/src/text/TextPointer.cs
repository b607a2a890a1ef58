namespace com.belrovex.text
{
	/// <summary>
	/// A position in a text buffer that follows the buffer's edits: text inserted at or before it
	/// moves it on, and text deleted before it moves it back (to the start of the deletion when it
	/// was inside it).
	/// </summary>
	public class TextPointer : ITextBufferListener
	{
		private ITextBuffer buffer;
		private int position;

		public TextPointer(ITextBuffer buffer, int position)
		{
			this.buffer = buffer;
			this.position = position;
			buffer.addTextBufferListener(this);
		}

		public int Position
		{
			get
			{
				return position;
			}
		}

		public void insertText(string str)
		{
			buffer.insertText(str, position);
		}

		public void textChanged(ITextBuffer b, int start, int end)
		{
		}

		public void textMoved(ITextBuffer b, int start, int offset)
		{
			if (position >= start)
				position += offset;
			else if (position > start + offset)
				position = start + offset;
		}
	}
}
