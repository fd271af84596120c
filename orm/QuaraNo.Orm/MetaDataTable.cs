/*
 * Holds a table's fields in the order they were added, along with its name, database, provider,
 * indexes and last update time, and enumerates those fields in that order. Adding a field makes
 * this table the field's Parent. Lookups by name ignore case.
 */
using System.Collections;

namespace QuaraNo.Orm;

public class MetaDataTable(string name) : iMetaDataTable
{
	private readonly List<iMetaDataField> _fields = [];

	public string Name { get; } = name;

	public string Database { get; set; }

	public iDBProvider Provider { get; set; }

	public int Count => _fields.Count;

	/// <summary>
	/// The first field flagged as primary key, or null when no field is.
	/// </summary>
	public iMetaDataField PrimaryKey => _fields.FirstOrDefault(f => f.PrimaryKey);

	public MetaDataIndexCollection Indexes { get; } = [];

	public DateTime LastUpdateTime { get; private set; }

	/// <summary>
	/// Lookup ignores case, so table["ID"] finds id, and an unknown name gives null, which
	/// Contains(string) relies on.
	/// </summary>
	public iMetaDataField this[string name] => _fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));

	public iMetaDataTable Add(string name, Type type)
	{
		return Add(new MetaDataField(name, type));
	}

	/// <summary>
	/// Adds the field and makes this table its parent.
	/// </summary>
	public iMetaDataTable Add(iMetaDataField field)
	{
		field.Parent = this;
		_fields.Add(field);
		return this;
	}

	public bool Contains(iMetaDataField field)
	{
		return _fields.Contains(field);
	}

	public bool Contains(string name)
	{
		return this[name] != null;
	}

	public void Clear()
	{
		// Only the fields are cleared: the indexes stay, and the removed fields still name this
		// table as Parent.
		_fields.Clear();
	}

	public void SetLastUpdateTime()
	{
		// Stamps local time; TableModifiedDateTime returns this value once the table has no rows.
		LastUpdateTime = DateTime.Now;
	}

	public IEnumerator<iMetaDataField> GetEnumerator()
	{
		return _fields.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
