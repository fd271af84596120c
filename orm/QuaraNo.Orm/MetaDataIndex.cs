/*
 * Named index of one type over an ordered list of fields, where Count is the number of those
 * fields.
 */
namespace QuaraNo.Orm;

public class MetaDataIndex(string name, eMetaDataIndexType type, params iMetaDataField[] fields) : iMetaDataIndex
{
	public string Name { get; } = name;

	public eMetaDataIndexType Type { get; } = type;

	public int Count => List.Count;

	public List<iMetaDataField> List { get; } = [.. fields];
}
