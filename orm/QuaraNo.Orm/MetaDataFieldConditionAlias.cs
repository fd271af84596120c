namespace QuaraNo.Orm;

/// <summary>
/// Selects whether the condition holds for the row, under the given name.
/// </summary>
public class MetaDataFieldConditionAlias(string name, ICondition condition) : MetaDataField(name, typeof(bool))
{
	public ICondition Condition { get; } = condition;
}
