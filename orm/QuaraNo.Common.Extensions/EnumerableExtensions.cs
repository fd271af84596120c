namespace QuaraNo.Common.Extensions;

public static class EnumerableExtensions
{
	/// <summary>
	/// A null sequence counts as empty.
	/// </summary>
	public static bool IsEmpty<T>(this IEnumerable<T> source)
	{
		return source == null || !source.Any();
	}
}
