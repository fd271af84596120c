namespace QuaraNo.Orm;

/// <summary>
/// What a provider's database allows.
/// </summary>
public interface IProviderFeatures
{
	bool PrimaryKeyUpdateAllowed { get; }

	bool PrimaryKeySchemaUpdateAllowed { get; }
}
