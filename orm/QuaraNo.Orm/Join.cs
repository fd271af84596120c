namespace QuaraNo.Orm;

/// <summary>
/// Joins the table of one column on its comparison with the other; further conditions are added to
/// the ON clause.
/// </summary>
public class Join(JoinType type, iMetaDataField column1, iMetaDataField column2) : IQueryJoin
{
	public JoinType Type { get; } = type;

	public iMetaDataField Column1 { get; } = column1;

	public iMetaDataField Column2 { get; } = column2;

	public eJoinCondition JoinCondition { get; set; }

	public ConditionCollection ConditionCollection { get; set; }
}
