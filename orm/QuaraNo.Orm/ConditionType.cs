namespace QuaraNo.Orm;

public enum ConditionType
{
	Like,
	Equal,
	NotEqual,
	GreaterThan,
	GreaterThanEqualTo,
	LessThan,
	LessThanEqualTo,
	InArray,
	NotInArray,
	IsNull,
	IsNotNull,
	/// <summary>
	/// Matches rows whose boolean field is not set.
	/// </summary>
	Ignore,
	/// <summary>
	/// Matches rows whose boolean field is set.
	/// </summary>
	IgnoreIfNull,
	RegEx,
	RegExNot,
	IsNullOrEmpty,
	IsNotNullOrEmpty,
}
