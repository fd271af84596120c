using System.Globalization;
using QuaraNo.Common.Extensions;

namespace QuaraNo.Common;

/// <summary>
/// Converts values read from a data source, or given by a caller, to the type that a field holds.
/// </summary>
public static class ConvertValue
{
	public static T To<T>(object value)
	{
		return (T)ConvertTo(typeof(T), value);
	}

	/// <summary>
	/// Null and DBNull give the type's default; Nullable&lt;T&gt; converts to T.
	/// </summary>
	public static object ConvertTo(Type type, object value)
	{
		if(value == null || value == DBNull.Value)
		{
			return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
		}
		var target = type.NormalizeFieldType();
		if(target.IsInstanceOfType(value))
		{
			return value;
		}
		if(target.IsEnum)
		{
			return value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, value);
		}
		if(target == typeof(Guid))
		{
			return Guid.Parse(value.ToString());
		}
		if(target == typeof(bool) && value is string text)
		{
			return int.TryParse(text, out var number) ? number != 0 : bool.Parse(text);
		}
		return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
	}
}
