namespace QuaraNo.Orm;

public interface ICondition
{
	iMetaDataField MetaDataField { get; }

	ConditionType ConditionType { get; }

	object Value { get; }

	WhereCondition Where { get; }

	/// <summary>
	/// Whether a condition of that type compares with a value.
	/// </summary>
	bool ConditionNeedsAdditionalValue(ConditionType conditionType);
}
