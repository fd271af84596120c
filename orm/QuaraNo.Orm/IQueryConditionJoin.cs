namespace QuaraNo.Orm;

/// <summary>
/// Joins a table on a condition.
/// </summary>
public interface IQueryConditionJoin : IQueryJoin
{
	iMetaDataTable Table { get; }

	ICondition Condition { get; }
}
