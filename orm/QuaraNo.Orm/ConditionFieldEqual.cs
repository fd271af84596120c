/*
 * The second field sits in MetaDataFieldEqual, and null is passed as the base condition's value.
 */
namespace QuaraNo.Orm;

/// <summary>
/// Compares two fields.
/// </summary>
public class ConditionFieldEqual(iMetaDataField field, ConditionType conditionType, iMetaDataField fieldEqual) : Condition(field, conditionType, null)
{
	public iMetaDataField MetaDataFieldEqual { get; } = fieldEqual;
}
