namespace QuaraNo.Orm;

/// <summary>
/// What a query selects, from where, and how. With no fields, every field of the table is selected.
/// </summary>
public record QueryParameters
{
	public iMetaDataTable Table { get; set; }

	public ConditionCollection Conditions { get; set; } = [];

	public MetaDataFieldCollection Fields { get; set; } = [];

	public JoinCollection Joins { get; set; }

	public GroupBy GroupBy { get; set; }

	public ConditionCollection Having { get; set; } = [];

	public OrderByCollection OrderBy { get; set; }

	public Limit Limit { get; set; }

	public QueryOptions QueryOptions { get; set; }

	/// <summary>
	/// Logs the query's SQL.
	/// </summary>
	public bool SqlDebug { get; set; }
}
