namespace QuaraNo.Orm;

/// <summary>
/// A table under an alias. It holds copies of the table's fields with itself as parent, so they are
/// written as "alias"."field".
/// </summary>
public class MetaDataAliasTable : MetaDataTable
{
	public MetaDataAliasTable(string alias, iMetaDataTable table)
	 : base(alias)
	{
		AliasedTable = table;
		foreach(var field in table)
		{
			Add(field.Name, field.FieldType);
		}
	}

	public iMetaDataTable AliasedTable { get; }
}
