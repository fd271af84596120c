/*
 * List of a query's joins, with nothing added to List.
 */
namespace QuaraNo.Orm;

public class JoinCollection : List<IQueryJoin>
{
}
