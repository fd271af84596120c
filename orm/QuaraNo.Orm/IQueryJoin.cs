/*
 * Common shape of query joins, which only have to expose their JoinType.
 */
namespace QuaraNo.Orm;

public interface IQueryJoin
{
	JoinType Type { get; }
}
