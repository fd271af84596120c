namespace QuaraNo.Orm;

/// <summary>
/// A selected column given as raw SQL, e.g. a subquery; without a name it gets a generated alias.
/// </summary>
public class MetaDataExpression(string name, string valueExpression) : MetaDataField(name, typeof(object))
{
	public string ValueExpression { get; } = valueExpression;
}
