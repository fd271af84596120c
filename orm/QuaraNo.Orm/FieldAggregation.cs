/*
 * Aggregate functions a field can be wrapped in, such as Count for grouped queries.
 */
namespace QuaraNo.Orm;

public enum FieldAggregation
{
	GroupConcat,
	DistinctCount,
	Distinct,
	Count,
	Sum,
	Year,
	Max,
	Min,
}
