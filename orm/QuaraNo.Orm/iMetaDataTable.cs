namespace QuaraNo.Orm;

/// <summary>
/// A table described as metadata; enumerates its fields in the order they were added.
/// </summary>
public interface iMetaDataTable : IEnumerable<iMetaDataField>
{
	string Name { get; }

	/// <summary>
	/// The database that holds the table, or null for the connection's own.
	/// </summary>
	string Database { get; }

	iDBProvider Provider { get; set; }

	int Count { get; }

	/// <summary>
	/// The first primary key field, or null.
	/// </summary>
	iMetaDataField PrimaryKey { get; }

	MetaDataIndexCollection Indexes { get; }

	DateTime LastUpdateTime { get; }

	/// <summary>
	/// The field of that name, or null.
	/// </summary>
	iMetaDataField this[string name] { get; }

	iMetaDataTable Add(string name, Type type);

	iMetaDataTable Add(iMetaDataField field);

	bool Contains(iMetaDataField field);

	bool Contains(string name);

	void Clear();

	void SetLastUpdateTime();
}
