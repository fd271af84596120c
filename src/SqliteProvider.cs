using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text;
using System.Text.RegularExpressions;

using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

using QuaraNo.Common;
using QuaraNo.Common.Collections;
using QuaraNo.Common.Extensions;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using QuaraNo.Orm.Exceptions;

using LoggerExtensions = Microsoft.Extensions.Logging.LoggerExtensions;

namespace QuaraNo.Orm.Sqlite;

/// <summary>
/// Provider for SQLite connections
/// </summary>
public class SqliteProvider : ProviderBase, iDBProvider
{
	/// <summary>
	/// Time Zone Management for Sqlite
	/// sqlite has no time zone handling,
	/// the framework has to connvert the DateTime data
	/// to the necessary format
	/// </summary>
	public enum TimeZoneUsage
	{
		/// <summary>
		/// YYYY-MM-DD HH:MM:SS in UTC
		/// </summary>
		UTC,
		/// <summary>
		/// YYYY-MM-DD HH:MM:SS.NNN in Local (server) formatting
		/// </summary>
		Local,
	}



	public SqliteProvider()
	 : base(ParameterPrefix)
	{
		_MetaDataCollection = new();
		Features = new SqliteProviderFeatures();
	}

	/// <summary>
	/// Standard method for accessing the paremeter Prefex to create new Parameters
	/// in Query string
	/// </summary>
	public const string ParameterPrefix = "$";

	/// <summary>
	/// Default value expression for the current timestamp
	/// </summary>
	public const string DefaultValueCurrentTimestamp = "CURRENT_TIMESTAMP";

	public TimeZoneUsage TimeZoneHandling { get; }
		= TimeZoneUsage.Local;

	/// <summary>
	/// SQLite doesn't have this, so just always return false.
	/// </summary>
	public override bool UseSeperateConnectionOnSchemaValidation
	{
		get
		{
			return false;
		}
		set
		{ }
	}

	public override string ConnectionString
	{
		get
		{
			return Settings?.ConnectionString;
		}
	}

	/// <summary>
	/// Access to Database name if possible otherwise ""
	/// </summary>
	public override string DatabaseName
	{
		get
		{
			// this would just repeat what's in the connection string
			return "";
		}
	}

	/// <summary>
	/// Access to metadata collection provider
	/// provide meta data for database
	/// </summary>
	public iMetaDataCollectionProvider MetaDataCollection
	{
		get
		{
			return _MetaDataCollection;
		}
	}

	/// <summary>
	/// Check if this provider is always for one database or can you have more then one
	/// </summary>
	public bool CanHaveMultipleTables
	{
		get
		{
			return true;      //sqlite can have multiple tables using attach whitout having to specify the db
		}
	}

	public IDbConnection DbConnection
	{
		get
		{
			return Connection;
		}
	}

	public SqliteConnection Connection
	{
		get
		{
			var ret = new SqliteConnection(ConnectionString);
			// Every access builds a new connection, opens it and switches the database to WAL
			// journaling, so callers own the returned connection and must dispose it.
			using (var cmd = new SqliteCommand("PRAGMA journal_mode=WAL;", ret))
			{
				if(ret.State != ConnectionState.Open)
				{
					ret.Open();
				}
				cmd.ExecuteScalar();
			}
			return ret;
		}
	}

	/// <summary>
	/// Test connection to the database.
	/// </summary>
	/// <returns></returns>
	public ProviderResult TestConnection()
	{
		var ret = new ProviderResult(false);
		using (var conn = new SqliteConnection(ConnectionString))
		{
			try
			{
				conn.Open();
				ret.OK = true;
			}
			catch(Exception e)
			{
				ret.Error = "Test connection failed";
				ret.OK = false;
				ret.Ex = e;
			}
		}
		return ret;
	}

	/// <summary>
	/// Simple method to pass forced reference into this assembly
	/// </summary>
	public static void ReferenceCallback()
	{
	}

	#region iDBProvider Members

	#region Query's

	/// <summary>
	/// Get the number of results that may be expecteded for the provided condition
	/// any selected fields and ordering are ignored to improve performance
	/// </summary>
	public int GetCount(IDbConnection connection, QueryCommandTimeout commandTimeout, Query query)
	{
		int ret = 0;

		var parm = query.Parameters with { };
		// The field list and ordering are replaced on a copy of the caller's query parameters. A
		// constant "1" column is selected so that the inner query stays valid while carrying no
		// real columns.
		parm.Fields = [];
		var exp = new MetaDataExpression("dummy", "1")
		{
			FieldType = typeof(string)
		};
		parm.Fields.Add(exp);
		parm.OrderBy = null;
		var nquery = Query.Create(parm);

		using var cmd = new SqliteSelectCommand(this, nquery).BuildCommand();

		UpdateCommandTimeout(connection, cmd, commandTimeout);
		// The built select is wrapped as a subquery so that joins and conditions apply exactly as
		// in the normal fetch. For example, "select 1 ... where x=$p0" becomes "select count(*)
		// from (select 1 ... where x=$p0) tmpcntquery".
		cmd.CommandText = $"select count(*) from ({cmd.CommandText}) tmpcntquery";
		if(nquery.SqlDebug || Settings.DebugSql)
		{
			DebugCommand(cmd);
		}
		cmd.Connection = (SqliteConnection)connection;
		cmd.ApplyTransaction();

		if(connection.State != ConnectionState.Open)
		{
			connection.Open();
		}
		// An empty result still yields one row with 0, because count(*) always returns a row.
		ret = ConvertValue.To<int>(cmd.ExecuteScalar());

		if(query.SqlDebug || Settings.DebugSql)
		{
			Logger?.LogInformation("Count={Count}", ret);
		}

		return ret;
	}

	/// <summary>
	/// Construct a new command for querying the database
	/// </summary>
	/// <param name="query"></param>
	/// <returns></returns>
	public virtual IDbCommand CreateSelectCommand(Query query)
	{
		return new SqliteSelectCommand(this, query).BuildCommand();
	}

	/// <summary>
	/// Execute a SQL query, passing each row as a dictionary
	/// of fields and the fields data to the callback
	/// The besetof<seealso cref="FetchEntity(IDbConnection,QueryCommandTimeout,Query)"/> and <seealso cref="FetchCollection(IDbConnection,QueryCommandTimeout,Query)"/> methods are the callbacks and will be used for handling the greater responsibity
	/// </summary>
	/// <param name="connection">The System.Data.IDbConnection instance to use.</param>
	/// <param name="commandTimeout">The number of seconds to allow the command to run before timeout</param>
	/// <param name="query"></param>
	/// <param name="fetchCallback"></param>
	public void FetchWithCallback(
		IDbConnection connection,
		QueryCommandTimeout commandTimeout,
		Query query,
		FetchDelegate fetchCallback
	)
	{
		var cmd = new SqliteSelectCommand(this, query);

		using var cmdBase = cmd.BuildCommand();

		UpdateCommandTimeout(connection, cmdBase, commandTimeout);
		cmdBase.Connection = (SqliteConnection)connection;
		cmdBase.ApplyTransaction();
		if(connection.State != ConnectionState.Open)
		{
			connection.Open();
		}
		if(query.SqlDebug || Settings.DebugSql)
		{
			DebugCommand(cmdBase);
		}
		using var reader = cmdBase.ExecuteReader();

		int count = 0;
		// The row dictionary and the per-field types are built on the first row only and then
		// overwritten in place. The callback therefore receives the same dictionary instance on
		// every call and must copy it if it keeps the values past that call.
		Dictionary<iMetaDataField, object> frow = null;
		Dictionary<iMetaDataField, Type> types = [];
		if(query.SqlDebug || Settings.DebugSql)
		{
			// RecordsAffected is reported before any row is read, and for a select it does not
			// hold the row count.
			Log($"Query returned {reader.RecordsAffected} records");
		}

		while(reader.Read())
		{
			if(frow == null)
			{
				frow = [];
				foreach(var pair in cmd.SelectedFields)
				{
					types.Add(pair.Value, GetConversionType(pair.Value));
					frow.Add(pair.Value, ConvertValue.ConvertTo(types[pair.Value], reader.GetFixedValue(pair.Key, types[pair.Value])));
				}
			}
			else
			{
				foreach(var pair in cmd.SelectedFields)
				{
					frow[pair.Value] = ConvertValue.ConvertTo(types[pair.Value], reader.GetFixedValue(pair.Key, types[pair.Value]));
				}
			}

			// The index is zero-based and counts only the rows passed to the callback.
			fetchCallback(count, frow);
			count++;
		}
	}

	/// <summary>
	/// Get the Type that matches the conversion for this provider
	/// </summary>
	/// <param name="field"></param>
	/// <returns></returns>
	protected override Type GetConversionType(iMetaDataField field)
	{
		// When ReadNullableTypes is set, values are converted to the nullable form of the field
		// type, so a database NULL can come back as null instead of the type's default.
		if(!Settings.ReadNullableTypes)
		{
			return field.GetRealType();
		}
		else
		{
			return field.GetNullableType();
		}
	}

	#region Recursive Queries

	#endregion Recursive Queries

	/// <summary>
	/// Get recursive details for a table with a foreign reference to itself
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="connection"></param>
	/// <param name="keyField"></param>
	/// <param name="pkField"></param>
	/// <param name="keyValue"></param>
	/// <returns></returns>
	public virtual List<T> RecursiveList<T>(IDbConnection connection, iMetaDataField keyField, iMetaDataField pkField, object keyValue)
	{
		// The key field fills the selected, key and parent roles, and the primary key field is
		// used as the child side of the self reference.
		return RecursiveList<T>(connection, keyField, keyField, keyField, pkField, keyValue, null);
	}

	/// <summary>
	/// Get recursive details for a table with a foreign reference to itself and an addition condtion(added as AND)
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="connection"></param>
	/// <param name="keyField"></param>
	/// <param name="pkField"></param>
	/// <param name="keyValue"></param>
	/// <param name="additionalCondition"></param>
	/// <returns></returns>
	public virtual List<T> RecursiveList<T>(IDbConnection connection, iMetaDataField keyField, iMetaDataField pkField, object keyValue, ICondition additionalCondition)
	{
		return RecursiveList<T>(connection, keyField, keyField, keyField, pkField, keyValue, additionalCondition);
	}

	/// <summary>
	/// Get recursive details for a table with a foreign reference to itself
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="connection"></param>
	/// <param name="selectedField"></param>
	/// <param name="keyField"></param>
	/// <param name="parentField"></param>
	/// <param name="childField"></param>
	/// <param name="keyValue"></param>
	/// <returns></returns>
	public virtual List<T> RecursiveList<T>(IDbConnection connection, iMetaDataField selectedField, iMetaDataField keyField, iMetaDataField parentField, iMetaDataField childField, object keyValue)
	{
		return RecursiveList<T>(connection, selectedField, keyField, parentField, childField, keyValue, null);
	}

	/// <summary>
	/// Get recursive details for a table with a foreign reference to itself and an addition condtion(added as AND)
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="connection"></param>
	/// <param name="selectedField"></param>
	/// <param name="keyField"></param>
	/// <param name="parentField"></param>
	/// <param name="childField"></param>
	/// <param name="keyValue"></param>
	/// <param name="additionalCondition"></param>
	/// <returns></returns>
	public virtual List<T> RecursiveList<T>(IDbConnection connection, iMetaDataField selectedField, iMetaDataField keyField, iMetaDataField parentField, iMetaDataField childField, object keyValue, ICondition additionalCondition)
	{
		SqliteRecursiveSelectCommand cmdBuilder = new(this);

		using var cmd = cmdBuilder.RecursiveListCommand(selectedField, keyField, parentField, childField, keyValue, additionalCondition);
		cmd.Connection = (SqliteConnection)connection;
		cmd.ApplyTransaction();

		if(connection.State != ConnectionState.Open)
		{
			connection.Open();
		}
		using var reader = cmd.ExecuteReader();
		var ret = new List<T>();
		while(reader.Read())
		{
			// Values are read with the key field's type even when a different field is selected,
			// and null results are skipped.
			ret.AddNotNull(reader.GetFixedValue(0, keyField.FieldType).To<T>());
		}
		return ret;
	}

	/// <summary>
	/// Execute a SQL query gathering the first result into a new entity of requested type.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="connection">The System.Data.IDbConnection instance to use.</param>
	/// <param name="commandTimeout">The number of seconds to allow the command to run before timeout</param>
	/// <param name="query"></param>
	/// <returns>The first entity found, or the default value if there where no records found</returns>
	public T FetchEntity<T>(
		IDbConnection connection,
		QueryCommandTimeout commandTimeout,
		Query query)
		where T : iEntity, new()
	{
		var cmd = new SqliteSelectCommand(this, query);

		using var cmdBase = cmd.BuildCommand();

		UpdateCommandTimeout(connection, cmdBase, commandTimeout);
		cmdBase.Connection = (SqliteConnection)connection;
		cmdBase.ApplyTransaction();

		if(connection.State != ConnectionState.Open)
		{
			connection.Open();
		}
		if(query.SqlDebug || Settings.DebugSql)
		{
			DebugCommand(cmdBase);
		}

		using var reader = cmdBase.ExecuteReader();
		Dictionary<string, iMetaDataField> keyValuePairs = null;
		while(reader.Read())
		{
			var entity = new T();
			// The field map is built from the first row and then reused, because every row of one
			// reader has the same columns.
			if(keyValuePairs == null)
			{
				// the query can have fields from the where statement, that isn't part of the metadata, so we can't accept all fields, just the ones where we can find a meta data field
				keyValuePairs = cmd.SelectedFields.ToDictionary(k => k.Key, v => v.Value.NormalizeEntityField());
			}
			foreach(var pair in keyValuePairs)
			{
				var field = pair.Value;
				// Selected fields that do not belong to the entity's table, such as ones added
				// only for conditions, are skipped.
				if(entity.MetaDataTable.Contains(field))
				{
					SetDataSourceValue(entity, field, reader.GetFixedValue(pair.Key, field.FieldType));
				}
			}
			//The entity shouldn't be dirty after the values are set.
			entity.ResetDirty();
			// Only the first row is read, so the query should already be narrowed or ordered so
			// that the wanted row comes first.
			return entity;
		}
		return default(T);           // Return default instance - if no records are available
	}

	/// <summary>
	/// Execute a SQL Query, gathering the results into an Entity
	/// than add the Entity into a List.
	/// The returned list is typed to the entity being filled.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="connection"></param>
	/// <param name="commandTimeout"></param>
	/// <param name="query"></param>
	/// <returns></returns>
	public List<T> FetchCollection<T>(
	IDbConnection connection,
	QueryCommandTimeout commandTimeout,
	Query query)
	where T : iEntity, new()
	{
		var cmd = new SqliteSelectCommand(this, query);

		using var cmdBase = cmd.BuildCommand();

		UpdateCommandTimeout(connection, cmdBase, commandTimeout);
		cmdBase.Connection = (SqliteConnection)connection;
		cmdBase.ApplyTransaction();

		if(connection.State != ConnectionState.Open)
		{
			connection.Open();
		}
		if(query.SqlDebug || Settings.DebugSql)
		{
			DebugCommand(cmdBase);
		}

		using var reader = cmdBase.ExecuteReader();
		var Collection = new List<T>();
		IEnumerable<KeyValuePair<string, iMetaDataField>> consideredFields = null;
		while(reader.Read())
		{
			var entity = new T();
			if(consideredFields == null)
			{
				// The filter is lazy and runs again on every row, evaluated against the first
				// entity's table metadata.
				consideredFields = cmd.SelectedFields.Where(s => entity.MetaDataTable.Contains(s.Value));
			}
			foreach(var pair in consideredFields)
			{
				SetDataSourceValue(entity, pair.Value, reader.GetFixedValue(pair.Key, pair.Value.FieldType));
			}
			//The entity shouldn't be dirty after the values are set.
			entity.ResetDirty();
			Collection.Add(entity);
		}
		return Collection;         // Return collection of entities
	}

	/// <summary>
	/// Maps each row through the projector mapping instead of an entity, so no dirty tracking is
	/// involved.
	/// </summary>
	public List<T> FetchProjection<T>(IDbConnection connection, QueryCommandTimeout commandTimeout, EntityProjectorMapping<T> mapping, Query query)
		where T : new()
	{
		var cmd = new SqliteSelectCommand(this, query);

		using var cmdBase = cmd.BuildCommand();

		UpdateCommandTimeout(connection, cmdBase, commandTimeout);
		cmdBase.Connection = (SqliteConnection)connection;
		cmdBase.ApplyTransaction();

		if(connection.State != ConnectionState.Open)
		{
			connection.Open();
		}
		if(query.SqlDebug || Settings.DebugSql)
		{
			DebugCommand(cmdBase);
		}

		using var reader = cmdBase.ExecuteReader();
		var collection = new List<T>();
		while(reader.Read())
		{
			var item = mapping.FromDictionary(reader.ToDictionary(cmd.SelectedFields));
			collection.Add(item);
		}
		// Return collection of entities
		return collection;
	}

	public List<T> FetchListSingleField<T>(IDbConnection connection, QueryCommandTimeout commandTimeout, iEntityField entityField, Query query)
	{
		return FetchListSingleField<T>(connection, commandTimeout, entityField.Field, query);
	}
	/// <summary>
	/// Fetch a list of values from a single field.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="connection"></param>
	/// <param name="commandTimeout"></param>
	/// <param name="field"></param>
	/// <param name="query"></param>
	/// <returns></returns>
	public List<T> FetchListSingleField<T>(IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataField field, Query query)
	{
		List<T> Collection = [];
		// The caller's query is changed in place, leaving it with only this field selected.
		query.Fields.Clear();
		query.Fields.Add(field);
		var cmd = new SqliteSelectCommand(this, query);

		using var cmdBase = cmd.BuildCommand();

		UpdateCommandTimeout(connection, cmdBase, commandTimeout);
		cmdBase.Connection = (SqliteConnection)connection;
		cmdBase.ApplyTransaction();

		if(connection.State != ConnectionState.Open)
		{
			connection.Open();
		}
		if(query.SqlDebug || Settings.DebugSql)
		{
			DebugCommand(cmdBase);
		}

		using var reader = cmdBase.ExecuteReader();
		while(reader.Read())
		{
			// Column 0 is used because the field list was reduced to the single field above.
			Collection.Add(reader.GetFixedValue(0, typeof(T)).To<T>());
		}
		return Collection;         // Return collection of entities
	}
	#endregion Query's


	#region Transaction methods

	/// <summary>
	/// Start a new transaction
	/// </summary>
	/// <returns></returns>
	public IDbConnection TransactionStart(IDbConnection conn)
	{
		if(conn.State != ConnectionState.Open)
		{
			conn.Open();
		}
		var connection = conn as SqliteConnection;

		// The transaction is started on the connection and not returned; commit and rollback look
		// it up again from the connection. The method returns the connection itself.
		connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);

		return connection;
	}

	/// <summary>
	/// Commit the requested transaction
	/// </summary>
	/// <param name="conn"></param>
	/// <returns></returns>
	public ProviderResult TransactionCommit(IDbConnection conn)
	{
		if(conn.State != ConnectionState.Open)
		{
			throw new Exception("Commit on a closed connection isn't possible");
		}

		// Commit needs a transaction already started on this same connection through
		// TransactionStart; without one, the lookup yields null and the method throws.
		var trans = (conn as SqliteConnection).GetConnectionTransaction();
		if(trans == null)
		{
			throw new Exception("No transaction available");
		}

		trans.Commit();
		return new ProviderResult
		{
			OK = true
		};
	}

	/// <summary>
	/// Cancel the requested transaction.
	/// </summary>
	/// <param name="conn"></param>
	/// <returns></returns>
	public ProviderResult TransactionRollback(IDbConnection conn)
	{
		if(conn.State != ConnectionState.Open)
		{
			throw new Exception("Commit on a closed connection isn't possible");
		}

		// Rollback uses the same lookup as commit; the exception text above mentions commit even
		// though this is the rollback path.
		var trans = (conn as SqliteConnection).GetConnectionTransaction();
		if(trans == null)
		{
			throw new Exception("No transaction available");
		}
		trans.Rollback();
		return new ProviderResult
		{
			OK = true
		};
	}
	#endregion Transaction methods

	#region Execute Query

	/// <summary>
	/// Executes the requested SQL statement.
	/// </summary>
	/// <param name="conn"></param>
	/// <param name="sql"></param>
	/// <returns></returns>
	public ProviderResult ExecuteQuery(IDbConnection conn, string sql)
	{
		return ExecuteQuery(conn, sql, null);
	}

	public ProviderResult ExecuteQuery(IDbConnection conn, string sql, Dictionary<string, object> parameters)
	{
		var result = new ProviderResult(false);

		// The command is created outside the try block so that its text is still available for the
		// result when execution fails.
		using var cmd = new SqliteCommand();

		try
		{
			cmd.CommandText = sql;
			cmd.Connection = (SqliteConnection)conn;
			cmd.ApplyTransaction();

			// Parameter names are used as given, so callers must include the "$" prefix that
			// appears in the SQL.
			if(parameters != null)
			{
				foreach(var pair in parameters)
				{
					cmd.Parameters.AddParameterWithFixedValue(pair.Key, pair.Value);
				}
			}

			if(Settings.DebugSql)
			{
				DebugCommand(cmd);
			}
			if(conn.State != ConnectionState.Open)
			{
				conn.Open();
			}
			cmd.ExecuteNonQuery();

			// Errors are returned in the result instead of thrown, so callers have to check OK.
			result.Set(true);
		}
		// Error
		catch(Exception e)
		{
			Logger?.LogError(e, "{Message}", e.Message);
			result.Ex = e;
			result.OK = false;
			result.Error = e.Message;
			result.Sql = cmd.CommandText;
		}
		return result;
	}

	public DateTime TableModifiedDateTime(IDbConnection connection, iMetaDataTable MetaData)
	{
		// The metadata's own last update time serves as the lower bound; the database value
		// replaces it only when it is later.
		var modified = MetaData.LastUpdateTime;
		using var cmd = new Microsoft.Data.Sqlite.SqliteCommand();
		try
		{
			cmd.Connection = (SqliteConnection)connection;
			cmd.ApplyTransaction();

			if(connection.State != ConnectionState.Open)
			{
				connection.Open();
			}

			// Only the index with the fixed "ix_lastmod" name is used, and its first column is
			// taken as the modification timestamp.
			var fixedIndexName = SqliteTableIndexer.NormalizeIndexName(MetaData, "ix_lastmod");
			if(MetaData.Indexes.Count > 0)
			{
				// the index should use the indexprovider on the connection instead, for now we create our own hardcoded
				iMetaDataIndex index = MetaData.Indexes[fixedIndexName];
				if(index != null && index.Count > 0)
				{
					cmd.CommandText = $"SELECT MAX(`{index.List[0].Name}`) as fixeddt FROM `{MetaData.Name}`";
					using var rd = cmd.ExecuteReader();
					if(rd.Read())
					{
						var dt = rd.GetFixedValue("fixeddt", typeof(DateTime)).To<DateTime?>();
						if(dt != null && dt > modified)
						{
							modified = dt.Value;
						}
					}
				}
			}
		}
		catch(Exception e)
		{
			Logger?.LogError(e, "{Message}", e.Message);
		}

		return modified;
	}

	#endregion Execute Query

	#region CRUD

	/// <summary>
	/// Update a pre-defined table, with strict conditions and values
	/// </summary>
	/// <param name="connection"></param>
	/// <param name="commandTimeout"></param>
	/// <param name="MetaData"></param>
	/// <param name="conditions"></param>
	/// <param name="values"></param>
	/// <returns></returns>
	public ProviderResult Update(
		IDbConnection connection,
		QueryCommandTimeout commandTimeout,
		iMetaDataTable MetaData,
		ConditionCollection conditions,
		FieldValueCollection values
	)
	{
		return Update(connection, commandTimeout, Query.Create(new QueryParameters
			{ Table = MetaData, Conditions = conditions }), values);
	}

	public ProviderResult Update(
		IDbConnection connection,
		QueryCommandTimeout commandTimeout,
		Query query,
		FieldValueCollection values)
	{
		ProviderResult result = new(false);

		var QryBld = new SqliteUpdateCommand(this, query, values);
		using var cmd = QryBld.BuildCommand();
		// With no value to set nothing is run, and the result reports success.
		if(cmd.CommandText.Length == 0)
		{
			result.OK = true;
			return result;
		}

		try
		{
			UpdateCommandTimeout(connection, cmd, commandTimeout);
			cmd.Connection = (SqliteConnection)connection;
			cmd.ApplyTransaction();

			if(query.SqlDebug || Settings.DebugSql)
			{
				DebugCommand(cmd);
			}
			if(connection.State != ConnectionState.Open)
			{
				connection.Open();
			}
			result.AffectedRows = cmd.ExecuteNonQuery();

			result.OK = true;
			// The table's update time is set after a successful statement even when no rows were
			// affected.
			query.Table.SetLastUpdateTime();
		}
		// Error
		catch(Exception e)
		{
			Logger?.LogError(e, "{Message}", e.Message);
			result.Set(e);
			result.Sql = cmd.CommandText;
		}
		return result;
	}

	/// <summary>
	/// Delete some data from a pre-defined set of conditions
	/// </summary>
	/// <param name="connection"></param>
	/// <param name="commandTimeout"></param>
	/// <param name="query"></param>
	/// <returns></returns>
	public ProviderResult Delete(IDbConnection connection, QueryCommandTimeout commandTimeout, Query query)
	{
		return Delete(
			connection,
			commandTimeout,
			query.Table,
			query.Conditions,
			query.SqlDebug || Settings.DebugSql);
	}

	public ProviderResult Delete(IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataTable metaDataTable, ConditionCollection conditions)
	{
		return Delete(connection, commandTimeout, metaDataTable, conditions, false);
	}

	/// <summary>
	/// The query is rebuilt from only the table and its conditions, so any other query settings
	/// have no effect on the delete.
	/// </summary>
	private ProviderResult Delete(IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataTable metaDataTable, ConditionCollection conditions, bool debug)
	{
		ProviderResult result = new(false);
		QueryParameters parms = new()
		{
			Table = metaDataTable,
			Conditions = conditions
		};
		var query = Query.Create(parms);

		var QryBld = new SqliteDeleteCommand(query);
		using var cmd = QryBld.BuildCommand();

		try
		{
			UpdateCommandTimeout(connection, cmd, commandTimeout);
			cmd.Connection = (SqliteConnection)connection;
			cmd.ApplyTransaction();

			// The non-short-circuit | has the same effect as || here, because both operands are
			// plain booleans.
			if(Settings.DebugSql | debug)
			{
				DebugCommand(cmd);
			}
			if(connection.State != ConnectionState.Open)
			{
				connection.Open();
			}
			result.AffectedRows = cmd.ExecuteNonQuery();

			result.OK = true;
			metaDataTable.SetLastUpdateTime();
		}
		catch(Exception e)
		{
			Logger?.LogError(e, "{Message}", e.Message);

			result.Set(e);
			result.Sql = cmd.CommandText;
		}

		return result;
	}
	#endregion CRUD

	#region Insert/Update entity

	/// <summary>
	/// Execute a SQL Update Command, using a strict pre-defined set of conditions
	/// </summary>
	/// <param name="connection"></param>
	/// <param name="commandTimeout"></param>
	/// <param name="metaData"></param>
	/// <param name="values"></param>
	/// <param name="result"></param>
	protected override void SqlUpdate(IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataTable metaData, FieldValueCollection values, ProviderResult result)
	{
		try
		{
			// Nothing is written when no value has changed, yet the result still reports success.
			if(!values.IsDirty)
			{
				result.OK = true;
				return;
			}
			// The update is always keyed on the primary key value alone, so a table without a
			// primary key cannot be updated through this path.
			var query = new Query()
				.SetTable(metaData)
				.AddCondition(
					  new Condition(
							metaData.PrimaryKey,
							ConditionType.Equal,
							values[metaData.PrimaryKey].Value
							)
				);

			var QryBld = new SqliteUpdateCommand(this, query, values);
			using var cmd = QryBld.BuildCommand();
			if(cmd.CommandText.Length == 0)
			{
				result.OK = true;
				return;
			}
			cmd.Connection = (SqliteConnection)connection;
			cmd.ApplyTransaction();

			if(connection.State != ConnectionState.Open)
			{
				connection.Open();
			}
			UpdateCommandTimeout(connection, cmd, commandTimeout);
			if(Settings.DebugSql)
			{
				DebugCommand(cmd);
			}
			// assign sql (possibly for debug purpose), but it can also be useful while there are issues
			result.Sql = cmd.CommandText;
			result.AffectedRows = cmd.ExecuteNonQuery();

			result.OK = true;
		}
		catch(Exception e)
		{
			Logger?.LogError(e,
				"Save exception={ExMessage}\\nSql={ResultSql}",
				e.Message, result.Sql);
			result.Set(e);
		}
	}

	/// <summary>
	/// Execute SQL Insert command.
	/// </summary>
	/// <param name="connection"></param>
	/// <param name="commandTimeout"></param>
	/// <param name="metaData"></param>
	/// <param name="values"></param>
	/// <param name="result"></param>
	protected override void SqlInsert(IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataTable metaData, FieldValueCollection values, ProviderResult result)
	{
		// Defaults are filled in before building the insert so that they become part of the
		// inserted values.
		SetDefaultValues(metaData, values);
		var QryBld = new SqliteInsertCommand(this, metaData, values);
		bool selectIdentity = false;
		using var cmd = QryBld.BuildCommand();
		cmd.Connection = (SqliteConnection)connection;
		UpdateCommandTimeout(connection, cmd, commandTimeout);
		cmd.ApplyTransaction();
		// The new row id is read back only for automatic keys with no default generator and a value
		// to take it; keys generated by the application are already in the values.
		if(metaData.PrimaryKey != null && metaData.PrimaryKey.Automatically && metaData.PrimaryKey.GetDefault == null && values[metaData.PrimaryKey] != null)
		{
			// Appending the select to the same command keeps the insert and the id read on one
			// connection, where last_insert_rowid refers to this insert. ExecuteScalar then
			// returns that id.
			cmd.CommandText += "; select last_insert_rowid();";
			selectIdentity = true;
		}

		if(connection.State != ConnectionState.Open)
		{
			connection.Open();
		}
		if(Settings.DebugSql)
		{
			DebugCommand(cmd);
		}
		result.Sql = cmd.CommandText;

		var dbresult = cmd.ExecuteScalar();
		if(selectIdentity)
		{
			var PK = values[metaData.PrimaryKey];
			// A key value that the caller already set is kept, and the returned row id is not
			// applied to it.
			if(values[metaData.PrimaryKey].isNull)
			{
				PK.SetValueAsType(dbresult);
				PK.IsDirty = false;
				if(Settings.DebugSql)
				{
					Log($"Identity={values[metaData.PrimaryKey]}");
				}
			}
			SetDataSourceValue(PK);
		}
		// All values are marked clean after the insert, so a later save on the same values skips
		// the update.
		values.ResetDirty();
		result.OK = true;
	}
	#endregion Insert/Update entity

	#region Query Building Helpers

	public string ConditionTypeToString(ConditionType condition)
	{
		string ret = "";
		switch(condition)
		{
			case ConditionType.Like:
				ret = " LIKE ";
				break;

			case ConditionType.Equal:
				ret = "=";
				break;

			case ConditionType.NotEqual:
				ret = "<>";
				break;

			case ConditionType.GreaterThan:
				ret = ">";
				break;

			case ConditionType.GreaterThanEqualTo:
				ret = ">=";
				break;

			case ConditionType.LessThan:
				ret = "<";
				break;

			case ConditionType.LessThanEqualTo:
				ret = "<=";
				break;

			case ConditionType.NotInArray:
				ret = " NOT IN ";
				break;

			case ConditionType.InArray:
				ret = " IN ";
				break;

			case ConditionType.IsNull:
			// IsNullOrEmpty and IsNotNullOrEmpty render only the null test here, so empty strings
			// are not matched by this operator text.
			case ConditionType.IsNullOrEmpty:
				ret = " IS NULL ";
				break;

			case ConditionType.IsNotNull:
			case ConditionType.IsNotNullOrEmpty:
				ret = " IS NOT NULL ";
				break;

			// REGEXP only works when a regexp function is registered on the connection; SQLite
			// itself provides none.
			case ConditionType.RegEx:
				ret = " REGEXP ";
				break;

			case ConditionType.RegExNot:
				ret = " NOT REGEXP ";
				break;

			default:
				// Any ConditionType not listed throws, so new enum members must be added here.
				throw new Exception("Condition unknown");
		}

		return ret;
	}
	#endregion Query Building Helpers

	#region Extended provider methods

	/// <summary>
	/// Get a collection of data using a complex query
	/// </summary>
	/// <param name="connection"></param>
	/// <param name="query"></param>
	/// <returns></returns>
	public List<Dictionary<iMetaDataField, object>> FetchData(IDbConnection connection, Query query)
	{
		var cmd = new SqliteSelectCommand(this, query);

		using var cmdBase = cmd.BuildCommand();

		// Keys are the column aliases used by the select command, and values are normalized fields
		// so that rows can be looked up by the table's fields.
		var stringDic = cmd.SelectedFields.ToDictionary(k => k.Key, v => v.Value.NormalizeEntityField());

		if(query.SqlDebug || Settings.DebugSql)
		{
			DebugCommand(cmdBase);
		}

		return FetchData(connection, cmdBase, stringDic);
	}

	/// <summary>
	/// Get a collection of data using a complex query
	/// </summary>
	/// <param name="connection"></param>
	/// <param name="command"></param>
	/// <param name="fieldsInQuery"></param>
	/// <returns></returns>
	public List<Dictionary<iMetaDataField, object>> FetchData(IDbConnection connection, SqliteCommand command, Dictionary<string, iMetaDataField> fieldsInQuery)
	{
		command.Connection = (SqliteConnection)connection;
		command.ApplyTransaction();

		if(connection.State != ConnectionState.Open)
		{
			connection.Open();
		}

		using var reader = command.ExecuteReader();
		var Collection = new List<Dictionary<iMetaDataField, object>>();
		while(reader.Read())
		{
			var row = new Dictionary<iMetaDataField, object>();
			foreach(var pair in fieldsInQuery)
			{
				// Each row gets a new dictionary, unlike FetchWithCallback, so callers can keep
				// the rows.
				row.Add(pair.Value, reader.GetFixedValue(pair.Key, pair.Value.FieldType));
			}
			Collection.Add(row);
		}
		return Collection;         // Return collection of entities
	}
	#endregion Extended provider methods

	#region Meta Data for Database
	public virtual iDBProviderIndexHandler IndexProvider
	{
		get
		{
			return new SqliteTableIndexer(this);
		}
	}

	/// <summary>
	/// https://www.sqlite.org/datatype3.html
	/// Sqlite has some data classes and some datatypes.
	/// classes are very loose, and there is no fixed length like the other providers
	/// </summary>
	/// <param name="field"></param>
	/// <param name="DataType"></param>
	/// <param name="ColumnType"></param>
	protected virtual void SetFieldType(MetaDataField field, string DataType, string ColumnType)
	{
		Match match;
		string theType;
		int length = -1;
		// Types with a length such as "INT(8)" are split into name and length. Without a length,
		// the column type is used and the length is treated as 1.
		if((match = rxTypeWithLength.Match(DataType)).Success)
		{
			var groups = match.Groups;
			theType = groups[1].Value;
			length = groups[2].Value.To<int>();
		}
		else
		{
			theType = ColumnType;
			length = 1;
		}
		switch(theType.ToLower())
		{
			case "int":
			case "integer":
				// 8 byte integer - can hold both int and true 64-bit integers
				if(length == 8)
				{
					field.FieldType = typeof(long);
				}
				else
				{
					field.FieldType = typeof(int);
				}
				break;

			// literal approximations
			case "real":
				field.FieldType = typeof(double);
				break;

			default:
				field.FieldType = typeof(string);
				// For example, "VARCHAR(40)" gives a string of length 40, while "TEXT" gives a
				// string of length 1.
				field.Length = (ulong)length;
				break;
		}
	}

	/// <summary>
	/// Get a list of table names available in the database
	/// </summary>
	/// <param name="connection"></param>
	/// <returns></returns>
	public string[] GetTableNames(IDbConnection connection)
	{
		var qry = new Query().SetTable(InformationSchemaTables)
			.AddCondition(
				new Condition(InformationSchemaTables["type"], ConditionType.Equal, "table")
		);

		return FetchData(connection, qry).Select(r => (string)r[InformationSchemaTables["name"]]).ToArray();
	}

	/// <summary>
	/// Get table schema detail from the database
	/// </summary>
	/// <param name="connection"></param>
	/// <param name="tablename"></param>
	/// <returns></returns>
	protected List<Dictionary<iMetaDataField, object>> GetSchemaTable(IDbConnection connection, string tablename)
	{
		using var cmd = new SqliteCommand("PRAGMA table_info('" + tablename?.Replace("'", "''") + "');");
		if(Settings.DebugSql)
		{
			DebugCommand(cmd);
		}
		var stringDic = new Dictionary<string, iMetaDataField>
			{
				{ "cid", InformationSchemaColumn["cid"] },
				{ "name", InformationSchemaColumn["name"] },
				{ "type", InformationSchemaColumn["type"] },
				{ "notnull", InformationSchemaColumn["notnull"] },
				{ "dflt_value", InformationSchemaColumn["dflt_value"] },
				{ "pk", InformationSchemaColumn["pk"] }
			};
		return FetchData(connection, cmd, stringDic);
	}
	/// <summary>
	/// Get/refresh the table Schema detail in table from database
	/// </summary>
	/// <param name="connection"></param>
	/// <param name="table"></param>
	/// <returns>Fully populated iMetaDataTable object, null if no details available otherwise populated from DB</returns>
	public iMetaDataTable GetSchema(IDbConnection connection, iMetaDataTable table)
	{
		if(table == null || string.IsNullOrEmpty(table.Name))
		{
			throw new Exception("Missing table of tablename");
		}
		if(table.Provider == null)
		{
			table.Provider = this;
		}
		try
		{
			// The table's fields are cleared before the lookup, so an unknown table leaves the
			// passed table empty and null is returned.
			table.Clear();
			var result = GetSchemaTable(connection, table.Name);
			if(result.IsEmpty())
			{
				return null;
			}
			var fieldName = InformationSchemaColumn["name"];
			var fieldType = InformationSchemaColumn["type"];
			var fieldNotNull = InformationSchemaColumn["notnull"];
			var fieldIsPrimary = InformationSchemaColumn["pk"];
			foreach(var row in result)
			{
				var field = new MetaDataField(row[fieldName].ToString(), typeof(string))
				{
					NotNull = row[fieldNotNull].To<bool>(),
					PrimaryKey = row[fieldIsPrimary].To<bool>()
				};

				SetFieldType(field, row[fieldType].ToString(), row[fieldType].ToString());
				// Only int primary keys count as automatic. An "INTEGER" column without a length
				// maps to int here, while "INT(8)" maps to long and is therefore never automatic.
				field.Automatically = field.PrimaryKey && field.FieldType == typeof(int);
				table.Add(field);
			}
		}
		catch
		{
			throw;
		}

		return table;
	}
	#endregion Meta Data for Database

	#region Database Schema/Table Information

	#region Table Managenment

	/// <summary>
	/// Describes the sqlite_master catalog, so catalog queries can run through the normal select
	/// path.
	/// </summary>
	public static readonly iMetaDataTable InformationSchemaTables = new MetaDataTable("sqlite_master")
		.Add("type", typeof(string))
		.Add("name", typeof(string))
		.Add("tbl_name", typeof(string))
		.Add("rootpage", typeof(string))
		.Add("sql", typeof(string));

	public static readonly iMetaDataTable InformationSchemaColumn = new MetaDataTable("COLUMNS")
		.Add("cid", typeof(int))
		.Add("name", typeof(string))
		.Add("type", typeof(string))
		.Add("notnull", typeof(bool))
		.Add("dflt_value", typeof(int))
		.Add("pk", typeof(int));

	/// <summary>
	/// Drop/remove the requested table from the database
	/// </summary>
	/// <param name="connection"></param>
	/// <param name="metaData"></param>
	/// <returns></returns>
	public ProviderResult DropTable(IDbConnection connection, iMetaDataTable metaData)
	{
		if(DisableSchemaUpdates)
		{
			throw new OrmNotAllowedToUpdateSchemaException();
		}
		if(connection.State != ConnectionState.Open)
		{
			connection.Open();
		}
		// The table name is inserted without quoting, so names that need quoting will fail here.
		return ExecuteQuery(connection, "DROP TABLE IF EXISTS " + metaData.Name + ";");
	}

	/// <summary>
	/// Create a table from meta data
	/// </summary>
	/// <param name="connection"></param>
	/// <param name="metaData"></param>
	/// <param name="drop"></param>
	/// <returns>a ProviderResult with informaton about weter the table could be created or if an error occured</returns>
	public ProviderResult CreateTableFromMetaData(IDbConnection connection, iMetaDataTable metaData, bool drop)
	{
		if(DisableSchemaUpdates)
		{
			throw new OrmNotAllowedToUpdateSchemaException();
		}
		if(connection.State != ConnectionState.Open)
		{
			connection.Open();
		}
		ProviderResult ret = new(false);
		if(drop)
		{
			// The result of the drop is ignored; a failed drop surfaces as an error when the table
			// is created.
			DropTable(connection, metaData);
		}

		// A table with no fields is refused, because SQLite does not accept CREATE TABLE with an
		// empty column list.
		if(metaData.Count > 0)
		{
			var sql = new StringBuilder();
			sql.Append("CREATE TABLE ").Append(metaData.Name).Append(" (");
			int count = 0;

			foreach(var field in metaData)
			{
				if(count++ > 0)
				{
					sql.Append(", ");
				}

				sql.Append(GetSqlField(field));
			}
			sql.Append(")");
			Log($"sql={sql}");

			var result = ExecuteQuery(connection, sql.ToString());
			ret.Set(result);
		}
		else
		{
			Logger?.LogError("No fields available, not creating table");

			ret.OK = false;
			ret.Error = "No fields available to create a table";
		}
		return ret;
	}
	#endregion Table Managenment

	#region Fields

	/// <summary>
	/// Access to providers standard/normalized type for field
	/// There is a lot less variances in Sqlite for fields then there is in other providers
	/// </summary>
	/// <param name="field"></param>
	/// <returns></returns>
	public Type NormalizeFieldTypeForCompare(iMetaDataField field)
	{
		// Enums are compared as int, matching how they are stored.
		if(field.IsEnum)
		{
			return typeof(int);
		}
		var fldType = field.FieldType.NormalizeFieldType();

		switch(Type.GetTypeCode(fldType))
		{
			case TypeCode.SByte:
			case TypeCode.Byte:
			case TypeCode.Int16:
			case TypeCode.UInt16:
			case TypeCode.Int32:
			case TypeCode.UInt32:
			case TypeCode.Int64:
			case TypeCode.UInt64:
			// Unknown type codes share the integer branch and return int.
			default:
				// sqlite dynamic typesystem moves everything into a integer when the value has no fractal
				return typeof(int);

			case TypeCode.Boolean:
				return typeof(int);

			case TypeCode.Empty:
			case TypeCode.Object:
				if(fldType == typeof(Guid))
				{
					return typeof(string);
				}
				throw new NotImplementedException();

			case TypeCode.Char:
			case TypeCode.String:
				return typeof(string);

			case TypeCode.Decimal:
			case TypeCode.Single:
			case TypeCode.Double:
				return typeof(double);

			case TypeCode.DateTime:
				// DateTime compares as long because it is stored as INT(8), which SetFieldType
				// reads back as long.
				return typeof(long);
		}
	}

	/// <summary>
	/// Compare two fields.
	/// </summary>
	/// <param name="sourceField"></param>
	/// <param name="databaseField"></param>
	/// <returns></returns>
	public bool CompareFields(iMetaDataField sourceField, iMetaDataField databaseField)
	{
		if(ReferenceEquals(sourceField, databaseField))
		{
			return true;
		}
		if(!string.Equals(sourceField.Name, databaseField.Name, StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}
		if(sourceField.Automatically != databaseField.Automatically)
		{
			return false;
		}
		if(sourceField.NotNull != databaseField.NotNull)
		{
			return false;
		}
		// When both fields are enums, they match once name, auto flag and nullability match,
		// without any further type check.
		if(sourceField.IsEnum && (sourceField.IsEnum == databaseField.IsEnum))
		{
			return true;
		}

		// The source field's type is compared in its normalized form, while the database field is
		// compared as read by SetFieldType.
		if(NormalizeFieldTypeForCompare(sourceField) != databaseField.FieldType)
		{
			return false;
		}

		switch(Type.GetTypeCode(sourceField.GetRealType()))
		{
			case TypeCode.SByte:
			case TypeCode.Byte:
			case TypeCode.Int16:
			case TypeCode.UInt16:
			case TypeCode.Int32:
			case TypeCode.UInt32:
			case TypeCode.Int64:
			case TypeCode.UInt64:
			case TypeCode.Boolean:
			case TypeCode.Char:
				return true;

			case TypeCode.Empty:
			case TypeCode.Object:
				if(sourceField.GetRealType() == typeof(Guid))
				{
					// Guid columns must have length 40, the VARCHAR(40) that GetSqlFieldDefinition
					// writes for them.
					return NormalizeLength(databaseField.Length) == 40;
				}
				return false;

			case TypeCode.String:
				return NormalizeLength(sourceField.Length) == NormalizeLength(databaseField.Length);

			//Sqlite does not really have fixed length, but we don't make use of that nor do we care really..

			case TypeCode.Decimal:
			case TypeCode.Single:
			case TypeCode.Double:
				return true;

			case TypeCode.DateTime:
				return true;
		}
		return true;
	}

	/// <summary>
	/// Normalize the length Sqlite doesn't really have limits on type and length, so just return the value
	/// </summary>
	/// <param name="length"></param>
	/// <returns></returns>
	public ulong NormalizeLength(ulong length)
	{
		return length;
	}

	/// <summary>
	/// Rename the given field
	/// </summary>
	/// <param name="conn"></param>
	/// <param name="mdt"></param>
	/// <param name="field">The field to bee renamed</param>
	/// <param name="newName">The new name</param>
	/// <returns></returns>
	public virtual ProviderResult MetaDataFieldRename(IDbConnection conn, iMetaDataTable mdt, iMetaDataField field, string newName)
	{
		if(DisableSchemaUpdates)
		{
			throw new OrmNotAllowedToUpdateSchemaException();
		}
		// update the name
		if(!ValidateFieldNameAllowed(newName))
		{
			throw new OrmFieldNameNotAllowedException(newName);
		}
		// The statement is built from plain string formatting, so names are inserted without
		// quoting.
		const string Sql = "alter table {0} CHANGE {1} {2} {3}";

		string sql = string.Format(Sql,
			 mdt.Name,
			 field.Name,
			 newName,
			 GetSqlFieldDefinition(field, false));
		return ExecuteQuery(conn, sql);
	}

	/// <summary>
	/// </summary>
	/// <param name="conn">Database connection handle</param>
	/// <param name="mdt">Meta data containing the table to add the field to</param>
	/// <param name="field">META data field declaration</param>
	/// <returns></returns>
	public ProviderResult MetaDataAddField(IDbConnection conn, iMetaDataTable mdt, iMetaDataField field)
	{
		if(DisableSchemaUpdates)
		{
			throw new OrmNotAllowedToUpdateSchemaException();
		}
		if(!ValidateFieldNameAllowed(field))
		{
			throw new OrmFieldNameNotAllowedException(field);
		}
		ProviderResult ret = new(false);
		// If the field already exists, the request becomes an alter instead of an add.
		if(mdt.Contains(field.Name))
		{
			return MetaDataAlterField(conn, mdt, field);
		}

		string sql = $"alter table {mdt.Name} add {GetSqlField(field)}";
		if(Settings.DebugSql)
		{
			Logger?.LogInformation(sql);
		}
		ret = ExecuteQuery(conn, sql);
		if(ret.OK)
		{
			// The field is added to the metadata only after the database change succeeded, which
			// keeps the two in step.
			mdt.Add(field);
		}
		if(Settings.DebugSql)
		{
			Logger?.LogInformation($"Result: {ret.OK}, error: {ret.Error}");
		}
		return ret;
	}

	/// <summary>
	/// Modify an existing field in table
	/// </summary>
	/// <param name="connection"></param>
	/// <param name="mdt"></param>
	/// <param name="field"></param>
	/// <returns></returns>
	public ProviderResult MetaDataAlterField(IDbConnection connection, iMetaDataTable mdt, iMetaDataField field)
	{
		if(DisableSchemaUpdates)
		{
			throw new OrmNotAllowedToUpdateSchemaException();
		}
		if(!ValidateFieldNameAllowed(field))
		{
			throw new OrmFieldNameNotAllowedException(field);
		}
		// The primary key clause is left out, since the column already exists in the table.
		string sql = $"ALTER TABLE {mdt.Name} MODIFY COLUMN {GetSqlField(field, false)}";

		return ExecuteQuery(connection, sql);
	}

	/// <summary>
	/// Drop a field from an existing table
	/// </summary>
	/// <param name="conn"></param>
	/// <param name="imdt"></param>
	/// <param name="field"></param>
	/// <returns></returns>
	public ProviderResult MetaDataDropField(IDbConnection conn, iMetaDataTable imdt, iMetaDataField field)
	{
		if(DisableSchemaUpdates)
		{
			throw new OrmNotAllowedToUpdateSchemaException();
		}
		string sql = $"alter table {imdt.Name} DROP COLUMN `{field.Name}`";

		return ExecuteQuery(conn, sql);
	}

	/// <summary>
	/// Drop multiple fields from an existing table in a single SQL statement
	/// </summary>
	/// <param name="conn"></param>
	/// <param name="imdt"></param>
	/// <param name="fields"></param>
	/// <returns></returns>
	public ProviderResult MetaDataDropField(IDbConnection conn, iMetaDataTable imdt, MetaDataFieldCollection fields)
	{
		if(DisableSchemaUpdates)
		{
			throw new OrmNotAllowedToUpdateSchemaException();
		}

		StringBuilder Sql = new();

		foreach(var field in fields)
		{
			if(!imdt.Contains(field))
			{
				throw new Exception(string.Format("Field {0} not a member of table {1}", field.StrongName, imdt.Name));
			}
			if(Sql.Length > 0)
			{
				Sql.Append(", ");
			}

			Sql.Append(string.Format("DROP COLUMN `{0}`", field.Name));
		}
		// The table prefix is inserted at the front only after all columns are collected. An empty
		// collection therefore yields "ALTER TABLE name " with nothing after it.
		Sql.Insert(0, string.Format("ALTER TABLE {0} ", imdt.Name));

		return ExecuteQuery(conn, Sql.ToString());
	}

	protected virtual string GetSqlField(iMetaDataField field)
	{
		return GetSqlField(field, true);
	}

	protected virtual string GetSqlField(iMetaDataField field, bool UseIndexes)
	{
		return new StringBuilder()
			 .Append($"\"{field.Name}\" ").Append(GetSqlFieldDefinition(field, UseIndexes))
			 .ToString();
	}

	protected virtual string GetSqlFieldDefinition(iMetaDataField field, bool UseIndexes)
	{
		var values = new StringBuilder();
		// Nullable types are resolved to their underlying type; the null constraint comes only
		// from NotNull, not from the CLR type.
		var isNullable = field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(Nullable<>);
		var isnumeric = false;
		switch(isNullable ? Type.GetTypeCode(field.FieldType.GenericTypeArguments[0]) : Type.GetTypeCode(field.FieldType))
		{
			case TypeCode.String:
				// for sqlite everything is varchar
				values.Append($"VARCHAR({field.Length})");
				break;

			case TypeCode.Char:
				values.Append("VARCHAR(1)");
				break;
			// sqlite3 doesn't have a bool type, but integer with (1)
			case TypeCode.Boolean:
				values.Append("INT(1)");
				break;

			case TypeCode.DateTime:
				// sqlite doesn't have a date time field, store in int and use long field instead
				values.Append("INT(8)");
				break;

			case TypeCode.SByte:
			case TypeCode.Byte:
			case TypeCode.Int16:
			case TypeCode.UInt16:
			case TypeCode.Int32:
			case TypeCode.UInt32:
			case TypeCode.Int64:
			case TypeCode.UInt64:
				values.Append("INTEGER");
				isnumeric = true;
				break;

			case TypeCode.Single:
			case TypeCode.Double:
			case TypeCode.Decimal:
				values.Append("REAL");
				isnumeric = true;
				break;

			case TypeCode.Object:
				if(field.GetRealType() == typeof(Guid))
				{
					values.Append("VARCHAR(40)");
				}
				else
				{
					throw new InvalidFieldTypeException(field.Name, field.FieldType);
				}
				break;

			case TypeCode.Empty:
			default:
				throw new InvalidFieldTypeException(field.Name, field.FieldType);
		}
		if(field.NotNull)
		{
			values.Append(" NOT NULL");
		}
		else
		{
			values.Append(" NULL");
		}
		if(UseIndexes && field.PrimaryKey)
		{
			values.Append(" primary key");
		}
		if(field.Automatically && isnumeric)
		{
			// SQLITe uses autoincrement to explicitly specify that the primary key value should only ever else be assigned getting the highest unused id in the table, but just is AUTNOINCREMENT itself
			values.Append(" autoincrement");
		}
		return values.ToString();
	}
	#endregion Fields

	#region Database Helpers

	/// <summary>
	/// Convert join condition to SQL string
	/// </summary>
	/// <param name="jc"></param>
	/// <returns></returns>
	public static string JoinConditionToString(eJoinCondition jc)
	{
		switch(jc)
		{
			case eJoinCondition.Regexp:
				return " REGEXP ";

			case eJoinCondition.NotRegexp:
				return " NOT REGEXP ";

			case eJoinCondition.NotEqual:
				return "!=";

			case eJoinCondition.Equal:
			default:
				return "=";
		}
	}

	/// <summary>
	/// Access to provider specific normalization of any type requested
	/// </summary>
	/// <param name="field"></param>
	/// <param name="requestedType"></param>
	/// <returns></returns>
	public bool? AcceptTypeForField(iMetaDataField field, Type requestedType)
	{
		var colType = Type.GetTypeCode(field.FieldType);
		// The answer is only given for bool requests, where it is true for integer columns; null
		// means the provider has no opinion.
		if(Type.GetTypeCode(requestedType) == TypeCode.Boolean)
		{
			switch(colType)
			{
				case TypeCode.Boolean:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
				case TypeCode.UInt64:
					return true;

				default:
					return false;
			}
		}
		return null;
	}

	/// <summary>
	/// Normalize the provided type to a fixed type within the provider
	/// </summary>
	/// <param name="requestedType"></param>
	/// <returns></returns>
	public Type NormalizeFieldType(Type requestedType)
	{
		var fixedType = requestedType.NormalizeFieldType();
		// Enums keep the type that was requested, not the normalized one.
		if(fixedType.IsEnum())
		{
			return requestedType;
		}
		switch(Type.GetTypeCode(fixedType))
		{
			case TypeCode.Char:
			case TypeCode.String:
				return typeof(string);

			case TypeCode.SByte:
			case TypeCode.Byte:
				return typeof(byte);

			case TypeCode.Decimal:
				return typeof(decimal);

			case TypeCode.Single:
			case TypeCode.Double:
				return typeof(double);

			case TypeCode.UInt16:
				return typeof(ushort);

			case TypeCode.Int16:
				return typeof(short);

			case TypeCode.UInt32:
				return typeof(uint);

			case TypeCode.Int32:
				return typeof(int);

			case TypeCode.UInt64:
				return typeof(ulong);

			case TypeCode.Int64:
				return typeof(long);

			case TypeCode.Boolean:
				return typeof(bool);

			case TypeCode.DateTime:
				return typeof(DateTime);

			case TypeCode.Object:
				if(fixedType == typeof(Guid))
				{
					return fixedType;
				}
				else
				{
					throw new InvalidFieldTypeException(requestedType);
				}
			case TypeCode.Empty:
			default:
				throw new InvalidFieldTypeException(requestedType);
		}
	}

	#endregion Database Helpers

	#endregion Database Schema/Table Information

	/// <summary>
	/// Captures the type name in group 1 and the length in group 2, for example "INT(8)" gives
	/// "INT" and 8.
	/// </summary>
	private static readonly Regex rxTypeWithLength = new(@"([a-zA-Z]{1,})\(([0-9]+)\)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

	private static readonly Regex rxTypeOnly = new(@"([a-zA-Z]{1,})", RegexOptions.IgnoreCase | RegexOptions.Compiled);

	#endregion iDBProvider Members
}
