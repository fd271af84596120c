/*
 * Finds the connection's current transaction through reflection. It takes the first instance
 * property, public or not, named Transaction in any letter case, and returns null when no such
 * property exists or its value is not a SqliteTransaction.
 */
using System;
using System.Linq;
using Microsoft.Data.Sqlite;
using System.Reflection;

namespace QuaraNo.Orm.Sqlite;
public static class SqliteConnectionExtensions {

	public static SqliteTransaction? GetConnectionTransaction(this SqliteConnection connection)
	{

		var prop = connection.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(p => string.Equals(p.Name, "Transaction", StringComparison.InvariantCultureIgnoreCase));
		return prop?.GetValue(connection) as SqliteTransaction;
	}
}
