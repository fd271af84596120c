namespace QuaraNo.Orm;

/// <summary>
/// Joins a subquery where its selected field JoinField equals SubQueryField of the outer query.
/// </summary>
public class QueryJoin(JoinType type, Query query, iMetaDataField joinField, iMetaDataField subQueryField) : IQueryJoin
{
	public JoinType Type { get; } = type;

	public Query Query { get; } = query;

	public iMetaDataField JoinField { get; } = joinField;

	public iMetaDataField SubQueryField { get; } = subQueryField;

	/// <summary>
	/// The subquery's alias; without one a name is generated.
	/// </summary>
	public string TableAlias { get; set; }
}
