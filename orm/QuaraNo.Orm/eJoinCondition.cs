/*
 * Comparisons a join condition can use: equality or a regular-expression match, either one plain
 * or negated.
 */
namespace QuaraNo.Orm;

public enum eJoinCondition
{
	Equal,
	NotEqual,
	Regexp,
	NotRegexp,
}
