namespace QuaraNo.Orm;

/// <summary>
/// A table's field read through an aggregate function; a SUM can run over a condition instead.
/// </summary>
public class MetaDataFieldWithAggregation(iMetaDataField field, FieldAggregation aggregation) : MetaDataField(field)
{
	public iMetaDataField Field { get; } = field;

	public FieldAggregation Aggregation { get; } = aggregation;

	public ICondition Condition { get; set; }
}
