namespace QuaraNo.Orm;

/// <summary>
/// A query, read through its parameters.
/// </summary>
public class Query
{
	/// <summary>
	/// The parameters that the query reads; a change to them changes the query.
	/// </summary>
	public QueryParameters Parameters { get; private set; } = new();

	public static Query Create(QueryParameters parameters)
	{
		return new Query { Parameters = parameters };
	}

	public Query SetTable(iMetaDataTable table)
	{
		Parameters.Table = table;
		return this;
	}

	public Query AddCondition(ICondition condition)
	{
		Parameters.Conditions.Add(condition);
		return this;
	}

	public iMetaDataTable Table => Parameters.Table;

	public ConditionCollection Conditions => Parameters.Conditions;

	public MetaDataFieldCollection Fields => Parameters.Fields;

	public JoinCollection Joins => Parameters.Joins;

	public GroupBy GroupBy => Parameters.GroupBy;

	public ConditionCollection Having => Parameters.Having;

	public OrderByCollection OrderBy => Parameters.OrderBy;

	public Limit Limit => Parameters.Limit;

	public QueryOptions QueryOptions => Parameters.QueryOptions;

	public bool SqlDebug => Parameters.SqlDebug;
}
