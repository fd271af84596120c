/*
 * ORM error with a fixed message: a delete can't take a join expression.
 */
namespace QuaraNo.Orm.Exceptions;

public class DeleteDoesNotSupportJoinExpression() : OrmException("Delete does not support a join expression")
{
}
