using System.Data;

namespace QuaraNo.Orm;

/// <summary>
/// Creates and drops a table's indexes in the database.
/// </summary>
public interface iDBProviderIndexHandler
{
	ProviderResult Add(IDbConnection connection, iMetaDataTable mdt, iMetaDataIndex index);

	ProviderResult Drop(IDbConnection connection, iMetaDataTable imdt, iMetaDataIndex index);
}
