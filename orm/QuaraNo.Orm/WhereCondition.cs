namespace QuaraNo.Orm;

/// <summary>
/// How a condition joins the ones before it.
/// </summary>
public enum WhereCondition
{
	And,
	Or,
}
