/*
 * Attaches the connection's current transaction to a command that has none; a command that already
 * has a transaction is left unchanged.
 */
using System;
using Microsoft.Data.Sqlite;

namespace QuaraNo.Orm.Sqlite;
public static class SqliteCommandExtensions {

	public static void ApplyTransaction(this SqliteCommand command)
	{
		if (command.Transaction != null) return; // already active
		var conn = command.Connection ?? throw new Exception("Connection is not set on command");
		var transaction = conn.GetConnectionTransaction();
		if (transaction != null)
		{
			command.Transaction = transaction;
		}
	}
}
