namespace QuaraNo.Orm;

public class MetaDataIndexCollection : List<iMetaDataIndex>
{
	/// <summary>
	/// The index of that name, or null.
	/// </summary>
	public iMetaDataIndex this[string name] => Find(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
}
