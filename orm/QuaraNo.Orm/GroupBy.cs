namespace QuaraNo.Orm;

public class GroupBy : List<GroupBy.StoreGroupBy>
{
	/// <summary>
	/// Writes fields as table.field.
	/// </summary>
	public bool UseStrongFieldNames { get; set; }

	/// <summary>
	/// Groups by the field, or by the first of the clauses that is not NULL when clauses are given.
	/// </summary>
	public class StoreGroupBy(iMetaDataField field, params object[] clauses)
	{
		public readonly iMetaDataField field = field;

		public readonly object[] clauses = clauses;
	}
}
