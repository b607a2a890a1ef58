/*
 * Declares a search over a char array, bounded by a given length and begun at a start index, that
 * returns a TextFinderResult.
 */
namespace com.belrovex.text
{
	public interface ITextFinder
	{
		TextFinderResult findText(char[] buffer, int bufferLength,
			int fromIndex);
	}
}
