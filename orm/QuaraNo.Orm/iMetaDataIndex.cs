/*
 * A table's index, found by name ignoring case, which providers create and drop.
 */
namespace QuaraNo.Orm;

public interface iMetaDataIndex
{
	string Name { get; }

	eMetaDataIndexType Type { get; }

	int Count { get; }

	List<iMetaDataField> List { get; }
}
