using System.Reflection;
using QuaraNo.Common;

namespace QuaraNo.Orm.Entities;

/// <summary>
/// Maps a row onto a new T: each field's value goes to T's property of the same name, in any case.
/// </summary>
public class EntityProjectorMapping<T>
	where T : new()
{
	public T FromDictionary(Dictionary<iMetaDataField, object> row)
	{
		var item = new T();
		foreach(var pair in row)
		{
			var property = typeof(T).GetProperty(pair.Key.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			property?.SetValue(item, ConvertValue.ConvertTo(property.PropertyType, pair.Value));
		}
		return item;
	}
}
