/*
 * Converts any object to T by handing it to ConvertValue.To.
 */
namespace QuaraNo.Common.Extensions;

public static class ObjectExtensions
{
	public static T To<T>(this object value)
	{
		return ConvertValue.To<T>(value);
	}
}
