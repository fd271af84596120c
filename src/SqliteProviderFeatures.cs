/*
 * Reports both primary key update features as unsupported; subclasses can override either flag.
 */
namespace QuaraNo.Orm.Sqlite;

public class SqliteProviderFeatures : IProviderFeatures
{
    public virtual bool PrimaryKeyUpdateAllowed => false;

    public virtual bool PrimaryKeySchemaUpdateAllowed => false;
}
