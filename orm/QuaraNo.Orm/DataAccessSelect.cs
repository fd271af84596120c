namespace QuaraNo.Orm;

/// <summary>
/// A provider's builder of SELECT commands.
/// </summary>
public interface DataAccessSelect
{
}
