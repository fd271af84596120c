/*
 * Adds an item to the list only when the item isn't null.
 */
namespace QuaraNo.Common.Collections;

public static class ListExtensions
{
	public static void AddNotNull<T>(this List<T> list, T item)
	{
		if(item != null)
		{
			list.Add(item);
		}
	}
}
