namespace QuaraNo.Orm;

/// <summary>
/// Compares a field with a value: a constant, a list for InArray, a
/// <see cref="ConditionValueFieldReference"/> or a <see cref="ConditionValueExpression"/>.
/// </summary>
public class Condition(iMetaDataField field, ConditionType conditionType, object value) : ICondition
{
	public iMetaDataField MetaDataField { get; } = field;

	public ConditionType ConditionType { get; } = conditionType;

	public object Value { get; } = value;

	public WhereCondition Where { get; set; }

	/// <summary>
	/// Format for the field, which it gets unquoted as {0}, e.g. "lower({0})".
	/// </summary>
	public string FieldFormat { get; set; }

	/// <summary>
	/// Format for the value's parameter, which it gets as {0}.
	/// </summary>
	public string ValueFormat { get; set; }

	public bool ConditionNeedsAdditionalValue(ConditionType conditionType)
	{
		return conditionType is not (ConditionType.IsNull or ConditionType.IsNotNull
			or ConditionType.Ignore or ConditionType.IgnoreIfNull
			or ConditionType.IsNullOrEmpty or ConditionType.IsNotNullOrEmpty);
	}
}
