/*
 * Kinds of SQL join a query can use: inner, left or right.
 */
namespace QuaraNo.Orm;

public enum JoinType
{
	Inner,
	Left,
	Right,
}
