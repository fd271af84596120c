namespace QuaraNo.Common.Extensions;

public static class TypeExtensions
{
	/// <summary>
	/// Nullable&lt;T&gt; gives T; any other type is returned as it is.
	/// </summary>
	public static Type NormalizeFieldType(this Type type)
	{
		return Nullable.GetUnderlyingType(type) ?? type;
	}

	public static bool IsEnum(this Type type)
	{
		return type.NormalizeFieldType().IsEnum;
	}

	public static bool HasInterface(this Type type, Type interfaceType)
	{
		return type.GetInterfaces().Contains(interfaceType);
	}
}
