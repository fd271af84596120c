using QuaraNo.Common;

namespace QuaraNo.Orm;

/// <summary>
/// The value of one field of a record, with a mark for a change since the last reset.
/// </summary>
public class FieldValue(iMetaDataField field)
{
	private object _value;

	public iMetaDataField MetaData { get; } = field;

	/// <summary>
	/// Setting the value makes it dirty; a value the caller sets no longer counts as read from the
	/// data source.
	/// </summary>
	public object Value
	{
		get
		{
			return _value;
		}
		set
		{
			_value = value;
			IsDirty = true;
			FromDataSource = false;
		}
	}

	public bool IsDirty { get; set; }

	public bool isNull => _value == null || _value == DBNull.Value;

	/// <summary>
	/// The value came from the data source, e.g. a key that the database assigned.
	/// </summary>
	internal bool FromDataSource { get; set; }

	/// <summary>
	/// Converts the value to the field's type, then sets it.
	/// </summary>
	public void SetValueAsType(object value)
	{
		Value = ConvertValue.ConvertTo(MetaData.FieldType, value);
	}

	public override string ToString()
	{
		return _value?.ToString();
	}
}
