using System.Data;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm;

/// <summary>
/// Settings, logging and the storing of entities that every provider shares.
/// </summary>
public abstract class ProviderBase
{
	/// <summary>
	/// A field name is a letter or underscore followed by letters, digits and underscores.
	/// </summary>
	private static readonly Regex rxFieldName = new(@"^[A-Za-z_][A-Za-z0-9_]*$", RegexOptions.Compiled);

	protected readonly string _ParameterPrefix;

	protected MetaDataCollection _MetaDataCollection;

	protected ProviderBase(string parameterPrefix)
	{
		_ParameterPrefix = parameterPrefix;
	}

	public ProviderSettings Settings { get; set; } = new();

	public ILogger Logger { get; set; }

	/// <summary>
	/// Refuses every change of the database's schema.
	/// </summary>
	public bool DisableSchemaUpdates { get; set; }

	public IProviderFeatures Features { get; protected set; }

	public abstract string ConnectionString { get; }

	public abstract string DatabaseName { get; }

	public abstract bool UseSeperateConnectionOnSchemaValidation { get; set; }

	/// <summary>
	/// Stores a new entity. Fields with a default generator get their value first; the entity's
	/// values are clean afterwards.
	/// </summary>
	public ProviderResult Insert(IDbConnection connection, QueryCommandTimeout commandTimeout, iEntity entity)
	{
		var result = new ProviderResult(false);
		try
		{
			SqlInsert(connection, commandTimeout, entity.MetaDataTable, entity.Values, result);
		}
		catch(Exception e)
		{
			Logger?.LogError(e, "{Message}", e.Message);
			result.Set(e);
		}
		return result;
	}

	/// <summary>
	/// Writes the entity's changed values to its record, found by the primary key.
	/// </summary>
	public ProviderResult Update(IDbConnection connection, QueryCommandTimeout commandTimeout, iEntity entity)
	{
		var result = new ProviderResult(false);
		SqlUpdate(connection, commandTimeout, entity.MetaDataTable, entity.Values, result);
		return result;
	}

	public bool ValidateFieldNameAllowed(string name)
	{
		return name != null && rxFieldName.IsMatch(name);
	}

	public bool ValidateFieldNameAllowed(iMetaDataField field)
	{
		return ValidateFieldNameAllowed(field.Name);
	}

	public void DebugCommand(IDbCommand command)
	{
		var parameters = command.Parameters.Cast<IDataParameter>().Select(p => $"{p.ParameterName}={p.Value}");
		Logger?.LogInformation("Sql={Sql} Parameters={Parameters}", command.CommandText, string.Join(", ", parameters));
	}

	protected void Log(string message)
	{
		Logger?.LogInformation("{Message}", message);
	}

	/// <summary>
	/// A null timeout keeps the command's default.
	/// </summary>
	protected void UpdateCommandTimeout(IDbConnection connection, IDbCommand command, QueryCommandTimeout commandTimeout)
	{
		if(commandTimeout != null)
		{
			command.CommandTimeout = commandTimeout.Seconds;
		}
	}

	/// <summary>
	/// Gives each null value whose field has a default generator the generated value.
	/// </summary>
	protected void SetDefaultValues(iMetaDataTable table, FieldValueCollection values)
	{
		foreach(var field in table.Where(f => f.GetDefault != null && values[f].isNull))
		{
			values[field].SetValueAsType(field.GetDefault());
		}
	}

	/// <summary>
	/// Sets the entity's value of the field as read from the data source.
	/// </summary>
	protected void SetDataSourceValue(iEntity entity, iMetaDataField field, object value)
	{
		var fieldValue = entity.Values[field];
		fieldValue.SetValueAsType(value);
		SetDataSourceValue(fieldValue);
	}

	protected void SetDataSourceValue(FieldValue value)
	{
		value.FromDataSource = true;
	}

	/// <summary>
	/// The type that a value of the field is converted to when it is read.
	/// </summary>
	protected abstract Type GetConversionType(iMetaDataField field);

	protected abstract void SqlInsert(IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataTable metaData, FieldValueCollection values, ProviderResult result);

	protected abstract void SqlUpdate(IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataTable metaData, FieldValueCollection values, ProviderResult result);
}
