using System.Globalization;

namespace QuaraNo.Common.Extensions;

public static class DateTimeExtensions
{
	/// <summary>
	/// The date as the number yyyyMMddHHmmss, e.g. 31 Jan 2024 23:59:59 gives 20240131235959.
	/// </summary>
	public static long ToTimestamp(this DateTime date)
	{
		return long.Parse(date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
	}
}
