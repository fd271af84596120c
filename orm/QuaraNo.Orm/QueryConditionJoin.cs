/*
 * Joins a table on any condition, e.g. pet.owner equal to a field reference to person.id.
 */
namespace QuaraNo.Orm;

public class QueryConditionJoin(JoinType type, iMetaDataTable table, ICondition condition) : IQueryConditionJoin
{
	public JoinType Type { get; } = type;

	public iMetaDataTable Table { get; } = table;

	public ICondition Condition { get; } = condition;
}
