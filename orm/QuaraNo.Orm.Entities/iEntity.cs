namespace QuaraNo.Orm.Entities;

/// <summary>
/// A record of a table; the caller's class implements it.
/// </summary>
public interface iEntity
{
	iMetaDataTable MetaDataTable { get; }

	FieldValueCollection Values { get; }

	/// <summary>
	/// Marks every value clean.
	/// </summary>
	void ResetDirty();
}
