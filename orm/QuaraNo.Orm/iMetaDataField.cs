namespace QuaraNo.Orm;

/// <summary>
/// A column of a table, described as metadata.
/// </summary>
public interface iMetaDataField
{
	string Name { get; }

	/// <summary>
	/// The table that holds the field; set when the field is added to one.
	/// </summary>
	iMetaDataTable Parent { get; set; }

	Type FieldType { get; }

	bool PrimaryKey { get; }

	/// <summary>
	/// The data source assigns the value, e.g. an auto increment key.
	/// </summary>
	bool Automatically { get; }

	bool NotNull { get; }

	ulong Length { get; }

	bool IsEnum { get; }

	/// <summary>
	/// "table.field", or just the name when the field has no parent.
	/// </summary>
	string StrongName { get; }

	/// <summary>
	/// Generates the value of a new record, or null when the field has no default.
	/// </summary>
	Func<object> GetDefault { get; }
}
