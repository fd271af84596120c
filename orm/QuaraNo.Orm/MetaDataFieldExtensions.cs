using QuaraNo.Common.Extensions;

namespace QuaraNo.Orm;

public static class MetaDataFieldExtensions
{
	/// <summary>
	/// The field's type without Nullable.
	/// </summary>
	public static Type GetRealType(this iMetaDataField field)
	{
		return field.FieldType.NormalizeFieldType();
	}

	/// <summary>
	/// The field's type as Nullable for value types, so that a NULL can be held.
	/// </summary>
	public static Type GetNullableType(this iMetaDataField field)
	{
		var type = field.GetRealType();
		return type.IsValueType ? typeof(Nullable<>).MakeGenericType(type) : type;
	}

	/// <summary>
	/// The table's field behind a conversion or an aggregation, else the field itself.
	/// </summary>
	public static iMetaDataField NormalizeEntityField(this iMetaDataField field)
	{
		return field switch
		{
			MetaDataFieldWithConversion conversion => conversion.Field,
			MetaDataFieldWithAggregation aggregation => aggregation.Field,
			_ => field
		};
	}
}
