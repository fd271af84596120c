namespace QuaraNo.Orm;

/// <summary>
/// A value that is another field of the row.
/// </summary>
public class ConditionValueFieldReference(iMetaDataField field)
{
	public iMetaDataField Field { get; } = field;
}
