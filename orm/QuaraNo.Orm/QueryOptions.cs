namespace QuaraNo.Orm;

public class QueryOptions
{
	/// <summary>
	/// Selected fields are named by their own names instead of a numbered alias.
	/// </summary>
	public bool SQLDontUseUniqueAlias { get; set; }
}
