namespace QuaraNo.Orm;

/// <summary>
/// The ordering of a query: <see cref="StoreOrderBy"/> items, or a <see cref="LiteralExpression"/>
/// written as it is.
/// </summary>
public class OrderByCollection : List<object>
{
	/// <summary>
	/// Writes fields as "table"."field".
	/// </summary>
	public bool UseStrongFieldNames { get; set; }

	/// <summary>
	/// Orders by the field, or by the first of the clauses that is not NULL when clauses are given.
	/// </summary>
	public class StoreOrderBy(iMetaDataField field, OrderByDirection direction, params object[] clauses)
	{
		public readonly iMetaDataField field = field;

		public readonly OrderByDirection direction = direction;

		public readonly object[] clauses = clauses;
	}
}
