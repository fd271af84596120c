namespace QuaraNo.Orm;

/// <summary>
/// A value given as SQL text.
/// </summary>
public class ConditionValueExpression(string valueExpression)
{
	public string ValueExpression { get; } = valueExpression;
}
