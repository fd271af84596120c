namespace QuaraNo.Orm;

public class ProviderSettings
{
	public string ConnectionString { get; set; }

	/// <summary>
	/// Logs the SQL of every command.
	/// </summary>
	public bool DebugSql { get; set; }

	/// <summary>
	/// Values are read as nullable types, so a NULL comes back as null instead of the type's default.
	/// </summary>
	public bool ReadNullableTypes { get; set; }
}
