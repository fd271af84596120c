namespace QuaraNo.Orm;

/// <summary>
/// A field selected under another name; it has no parent, so it is always written unqualified.
/// </summary>
public interface iMetaDataAliasField : iMetaDataField
{
	iMetaDataField AliasedField { get; }
}
