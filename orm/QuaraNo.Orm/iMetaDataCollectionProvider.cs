namespace QuaraNo.Orm;

/// <summary>
/// The tables that a provider knows.
/// </summary>
public interface iMetaDataCollectionProvider : IEnumerable<iMetaDataTable>
{
}
