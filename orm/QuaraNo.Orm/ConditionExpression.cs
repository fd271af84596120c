namespace QuaraNo.Orm;

/// <summary>
/// A condition on a field given as SQL text; with no field, a <see cref="ConditionValueExpression"/>
/// is the whole condition.
/// </summary>
public class ConditionExpression(string field, ConditionType conditionType, object value) : Condition(null, conditionType, value)
{
	public string Field { get; } = field;
}
