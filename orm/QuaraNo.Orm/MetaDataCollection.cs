/*
 * List of table metadata that also serves as an iMetaDataCollectionProvider.
 */
namespace QuaraNo.Orm;

public class MetaDataCollection : List<iMetaDataTable>, iMetaDataCollectionProvider
{
}
