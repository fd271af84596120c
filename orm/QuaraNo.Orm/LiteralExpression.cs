namespace QuaraNo.Orm;

/// <summary>
/// SQL text written as it is.
/// </summary>
public class LiteralExpression(string value)
{
	public string Value { get; } = value;

	public override string ToString()
	{
		return Value;
	}
}
