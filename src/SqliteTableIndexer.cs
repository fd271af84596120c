/*
 * Creates and drops SQLite indexes described by table and index metadata by building CREATE INDEX
 * and DROP INDEX statements and running them. Each operation has an overload that takes a
 * connection from the provider and disposes it afterwards, and one that runs on a connection the
 * caller supplies, opening it if needed. Add and Drop derive the stored index name the same way,
 * so Drop can find an index that Add created. Both throw when the provider disables schema
 * updates, and both skip primary keys.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using QuaraNo.Common.Collections;
using QuaraNo.Orm;
using Microsoft.Data.Sqlite;
using QuaraNo.Orm.Exceptions;

namespace QuaraNo.Orm.Sqlite
{
	public class SqliteTableIndexer : iDBProviderIndexHandler
	{
		private SqliteProvider _provider;
		
		public SqliteTableIndexer(SqliteProvider provider)
		{
			_provider = provider;
		}

		public MetaDataIndexCollection GetIndexes(iMetaDataTable imdt)
		{
			using (IDbConnection connection = _provider.DbConnection)
			{
				return GetIndexes(connection, imdt);
			}
		}

		public MetaDataIndexCollection GetIndexes(IDbConnection connection, iMetaDataTable imdt)
		{
			return new MetaDataIndexCollection();
		}

		public static string NormalizeIndexName(iMetaDataTable table, iMetaDataIndex index)
		{
			return NormalizeIndexName(table, index.Name);
		}

		public static string NormalizeIndexName(iMetaDataTable table, string indexName)
		{
			// Makes the name unique per table, e.g. index "ix_email" on table "users" gives
			// "ix_email_on_users".
			return indexName + "_on_" + table.Name;
		}

		private static string EscapeIdentifier(string name)
		{
			// Doubles embedded quotes so the name stays inside a "..." identifier, e.g. a"b
			// becomes a""b; null passes through.
			return name == null ? null : name.Replace("\"", "\"\"");
		}

		public ProviderResult Add(iMetaDataTable mdt, iMetaDataIndex index)
		{
			if (_provider.DisableSchemaUpdates)
			{
				throw new OrmNotAllowedToUpdateSchemaException();
			}
			using (IDbConnection connection = _provider.DbConnection)
			{
				return Add(connection, mdt, index);
			}
		}

		public ProviderResult Add(IDbConnection connection, iMetaDataTable mdt, iMetaDataIndex index)
		{
			// Checked again because callers may use this overload directly.
			if (_provider.DisableSchemaUpdates)
			{
				throw new OrmNotAllowedToUpdateSchemaException();
			}
			ProviderResult result = new ProviderResult(false);
			// Primary keys are left alone, and the result stays OK false.
			if (index.Type != eMetaDataIndexType.PK && !string.Equals(index.Name, "PRIMARY", StringComparison.OrdinalIgnoreCase))
			{
				// An index with no fields builds no statement and returns OK false.
				if (index.Count > 0)
				{
					StringBuilder sb = new StringBuilder();
					foreach (iMetaDataField field in index.List)
					{
						// Joins field names with commas, e.g. fields a and b give "a,b".
						sb.Append(sb.Length == 0 ? "" : ",").Append(field.Name);
					}
					// For a non-unique index {3} is empty, giving "CREATE  INDEX", which SQLite
					// accepts.
					string query = string.Format("CREATE {3} INDEX \"{0}\" ON \"{1}\" ({2})",
						EscapeIdentifier(NormalizeIndexName(mdt, index)),
						EscapeIdentifier(mdt.Name),
						sb.ToString(),
						index.Type == eMetaDataIndexType.Unique ? "UNIQUE" : string.Empty
						);
					using (SqliteCommand dbCommand = new SqliteCommand())
					{
						dbCommand.CommandText = query;
						// The cast needs a SqliteConnection; any other IDbConnection throws
						// InvalidCastException.
						dbCommand.Connection = (SqliteConnection)connection;
						if (connection.State != ConnectionState.Open)
						{
							connection.Open();
						}
						if (_provider.Settings.DebugSql)
						{
							_provider.DebugCommand(dbCommand);
						}
						// Exceptions from here reach the caller, unlike in Drop.
						dbCommand.ExecuteNonQuery();
						result.OK = true;
					}
				}
			}
			return result;
		}

		public ProviderResult Drop(iMetaDataTable mdt, iMetaDataIndex index)
		{
			if (_provider.DisableSchemaUpdates)
			{
				throw new OrmNotAllowedToUpdateSchemaException();
			}
			using (IDbConnection connection = _provider.DbConnection)
			{
				return Drop(connection, mdt, index);
			}
		}

		public ProviderResult Drop(IDbConnection connection, iMetaDataTable imdt, iMetaDataIndex index)
		{
			if (_provider.DisableSchemaUpdates)
			{
				throw new OrmNotAllowedToUpdateSchemaException();
			}
			ProviderResult result = new ProviderResult(false);
			if (index.Type != eMetaDataIndexType.PK && !string.Equals(index.Name, "PRIMARY", StringComparison.OrdinalIgnoreCase))
			{
				string query = string.Format("DROP INDEX \"{0}\"", EscapeIdentifier(NormalizeIndexName(imdt, index)));
				// Failures are caught and returned in the result with the message and exception,
				// and OK set to false.
				try
				{
					using (SqliteCommand dbCommand = new SqliteCommand())
					{
						dbCommand.Connection = (SqliteConnection)connection;
						dbCommand.CommandText = query;
						if (connection.State != ConnectionState.Open)
						{
							connection.Open();
						}
						if (_provider.Settings.DebugSql)
						{
							_provider.DebugCommand(dbCommand);
						}
						dbCommand.ExecuteNonQuery();
						result.OK = true;
					}
				}
				catch (Exception ex)
				{
					result.OK = false;
					result.Error = ex.Message;
					result.Ex = ex;
				}
			}
			return result;
		}
	}
}
