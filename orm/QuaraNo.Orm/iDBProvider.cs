namespace QuaraNo.Orm;

/// <summary>
/// A provider that runs queries on one kind of database.
/// </summary>
public interface iDBProvider
{
}
