/*
 * ORM error for an unsupported type, named with or without its field; NormalizeFieldType throws it
 * for object.
 */
namespace QuaraNo.Orm.Exceptions;

public class InvalidFieldTypeException : OrmException
{
	public InvalidFieldTypeException(string name, Type type)
	 : base($"Field {name} has a type that is not supported: {type}")
	{
	}

	public InvalidFieldTypeException(Type type)
	 : base($"Type not supported: {type}")
	{
	}
}
