namespace QuaraNo.Orm;

/// <summary>
/// Conditions joined by each one's Where; a nested collection is one condition, in parentheses.
/// </summary>
public class ConditionCollection : List<ICondition>, ICondition
{
	public ConditionCollection()
	{
	}

	public ConditionCollection(ICondition condition)
	{
		Add(condition);
	}

	public WhereCondition Where { get; set; }

	iMetaDataField ICondition.MetaDataField => null;

	ConditionType ICondition.ConditionType => ConditionType.Ignore;

	object ICondition.Value => null;

	/// <summary>
	/// A collection compares with no value of its own.
	/// </summary>
	bool ICondition.ConditionNeedsAdditionalValue(ConditionType conditionType)
	{
		return false;
	}
}
