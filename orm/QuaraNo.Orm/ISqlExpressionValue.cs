namespace QuaraNo.Orm;

/// <summary>
/// One part of a <see cref="SqlExpression"/> and the values it takes.
/// </summary>
public interface ISqlExpressionValue
{
	object[] Values { get; }
}
