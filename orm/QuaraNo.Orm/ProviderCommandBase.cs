namespace QuaraNo.Orm;

/// <summary>
/// Base of a provider's command builders.
/// </summary>
public abstract class ProviderCommandBase
{
	/// <summary>
	/// The value came from the data source, so the caller did not set it.
	/// </summary>
	protected bool IsDataSourceValue(FieldValue value)
	{
		return value.FromDataSource;
	}

	/// <summary>
	/// The same conditions, each field swapped for the alias table's field of that name.
	/// </summary>
	protected ICondition RewriteConditionsToAliasTable(ICondition condition, iMetaDataTable aliasTable)
	{
		if(condition is ConditionCollection collection)
		{
			var rewritten = new ConditionCollection { Where = collection.Where };
			rewritten.AddRange(collection.Select(c => RewriteConditionsToAliasTable(c, aliasTable)));
			return rewritten;
		}
		if(condition.GetType() == typeof(Condition))
		{
			var plain = (Condition)condition;
			return new Condition(aliasTable[plain.MetaDataField.Name], plain.ConditionType, plain.Value)
			{
				Where = plain.Where,
				FieldFormat = plain.FieldFormat,
				ValueFormat = plain.ValueFormat
			};
		}
		return condition;
	}
}
