/*
 * Conversions a field can be put through: the two null tests, or date.
 */
namespace QuaraNo.Orm;

public enum FieldConversion
{
	IsNull,
	IsNotNull,
	Date,
}
