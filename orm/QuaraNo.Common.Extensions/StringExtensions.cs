namespace QuaraNo.Common.Extensions;

public static class StringExtensions
{
	/// <summary>
	/// Splits the text on the separator and trims each part, e.g. "1, 2,3" gives "1", "2" and "3".
	/// </summary>
	public static string[] BreakIntoSegments(this string text, char separator)
	{
		return text.Split(separator, StringSplitOptions.TrimEntries);
	}
}
