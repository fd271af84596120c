namespace QuaraNo.Orm;

/// <summary>
/// A table's field read through a conversion.
/// </summary>
public class MetaDataFieldWithConversion(iMetaDataField field, FieldConversion conversion) : MetaDataField(field)
{
	public iMetaDataField Field { get; } = field;

	public FieldConversion Conversion { get; } = conversion;
}
