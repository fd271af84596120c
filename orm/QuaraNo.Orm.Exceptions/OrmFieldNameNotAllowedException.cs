/*
 * Error for a refused field name, built from the name or from the field itself.
 */
namespace QuaraNo.Orm.Exceptions;

public class OrmFieldNameNotAllowedException(string name) : OrmException($"Field name '{name}' is not allowed")
{
	public OrmFieldNameNotAllowedException(iMetaDataField field)
	 : this(field.Name)
	{
	}
}
