namespace QuaraNo.Orm;

/// <summary>
/// A value computed in SQL from its parts, in order, e.g. IFNULL of a field followed by an added
/// value.
/// </summary>
public class SqlExpression
{
	public List<ISqlExpressionValue> Items { get; } = [];

	public class SqlExpressionIfNull(params object[] values) : ISqlExpressionValue
	{
		public object[] Values { get; } = values;
	}

	public class SqlExpressionConcat(params object[] values) : ISqlExpressionValue
	{
		public object[] Values { get; } = values;
	}

	public class SqlExpressionAddValue(object value) : ISqlExpressionValue
	{
		public object[] Values { get; } = [value];
	}

	public class SqlExpressionNow : ISqlExpressionValue
	{
		public object[] Values { get; } = [];
	}
}
