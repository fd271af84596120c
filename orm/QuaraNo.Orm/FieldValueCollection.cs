namespace QuaraNo.Orm;

/// <summary>
/// One value for each field of a table, in the table's order.
/// </summary>
public class FieldValueCollection(iMetaDataTable table) : List<FieldValue>(table.Select(field => new FieldValue(field)))
{
	/// <summary>
	/// The value of the field, or null when the field is not the table's.
	/// </summary>
	public FieldValue this[iMetaDataField field] => Find(v => v.MetaData == field);

	public bool IsDirty => Exists(v => v.IsDirty);

	public void ResetDirty()
	{
		ForEach(v => v.IsDirty = false);
	}
}
