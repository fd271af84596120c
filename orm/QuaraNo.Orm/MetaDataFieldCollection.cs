namespace QuaraNo.Orm;

public class MetaDataFieldCollection : List<iMetaDataField>
{
	public MetaDataFieldCollection()
	{
	}

	/// <summary>
	/// Every field of the table.
	/// </summary>
	public MetaDataFieldCollection(iMetaDataTable table)
	 : base(table)
	{
	}
}
