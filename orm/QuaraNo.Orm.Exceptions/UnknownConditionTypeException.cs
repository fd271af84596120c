/*
 * Thrown while building SQL for a condition type the builder doesn't handle, such as
 * IsNullOrEmpty.
 */
namespace QuaraNo.Orm.Exceptions;

public class UnknownConditionTypeException() : OrmException("Unknown condition type")
{
}
