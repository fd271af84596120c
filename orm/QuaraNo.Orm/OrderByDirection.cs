/*
 * Sort direction for an ordered query: ascending or descending.
 */
namespace QuaraNo.Orm;

public enum OrderByDirection
{
	Asc,
	Desc,
}
