namespace QuaraNo.Orm;

/// <summary>
/// A value written as raw SQL, e.g. CURRENT_TIMESTAMP.
/// </summary>
public class FieldValueExpression(string expression)
{
	public string Expression { get; } = expression;
}
