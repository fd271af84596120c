/*
 * Schema changes throw this once the provider's DisableSchemaUpdates is set, before the database
 * is touched.
 */
namespace QuaraNo.Orm.Exceptions;

public class OrmNotAllowedToUpdateSchemaException() : OrmException("Schema updates are disabled for this provider")
{
}
