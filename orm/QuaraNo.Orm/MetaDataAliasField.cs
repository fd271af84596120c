/*
 * Field under a new name that takes the aliased field's type and keeps that field.
 */
namespace QuaraNo.Orm;

public class MetaDataAliasField(string alias, iMetaDataField field) : MetaDataField(alias, field.FieldType), iMetaDataAliasField
{
	public iMetaDataField AliasedField { get; } = field;
}
