/*
 * Base of the ORM's exceptions; it only carries the message.
 */
namespace QuaraNo.Orm.Exceptions;

public class OrmException(string message) : Exception(message)
{
}
