namespace QuaraNo.Orm.Entities;

/// <summary>
/// A field of an entity; the caller's class implements it.
/// </summary>
public interface iEntityField
{
	iMetaDataField Field { get; }
}
