/*
 * Describes one column: its name, CLR type, key, automatic and not-null flags, its length, and an
 * optional factory for a default value. Parent is set when a table adds the field, and StrongName
 * uses it to prefix the table name.
 */
using QuaraNo.Common.Extensions;

namespace QuaraNo.Orm;

public class MetaDataField(string name, Type type) : iMetaDataField
{
	/// <summary>
	/// A field that stands for another one: its name, type and parent.
	/// </summary>
	protected MetaDataField(iMetaDataField field)
	 : this(field.Name, field.FieldType)
	{
		Parent = field.Parent;
	}

	public string Name { get; } = name;

	public iMetaDataTable Parent { get; set; }

	public Type FieldType { get; set; } = type;

	public bool PrimaryKey { get; set; }

	public bool Automatically { get; set; }

	public bool NotNull { get; set; }

	public ulong Length { get; set; }

	public bool IsEnum => FieldType.IsEnum();

	/// <summary>
	/// For example, title added to table book gives book.title; a field with no parent gives just
	/// title.
	/// </summary>
	public string StrongName => Parent == null ? Name : Parent.Name + "." + Name;

	public Func<object> GetDefault { get; set; }
}
