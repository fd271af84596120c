namespace QuaraNo.Orm;

/// <summary>
/// A full text match on a field; SQLite's provider refuses it.
/// </summary>
public class ConditionMatch(iMetaDataField field, object value) : Condition(field, ConditionType.Like, value)
{
}
