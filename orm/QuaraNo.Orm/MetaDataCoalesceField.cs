namespace QuaraNo.Orm;

/// <summary>
/// Selects the first of the fields that is not NULL, under the given name.
/// </summary>
public class MetaDataCoalesceField(string name, params iMetaDataField[] fields) : MetaDataField(name, typeof(object))
{
	public iMetaDataField[] Fields { get; } = fields;
}
