/*
 * Builds a DELETE statement for the query's table. A query with joins is rejected, and a WHERE
 * clause is added only when the parsed conditions produce text; any condition parameters are added
 * to the same command.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using QuaraNo.Common.Extensions;
using QuaraNo.Orm.Exceptions;
using System.Transactions;

namespace QuaraNo.Orm.Sqlite;
public class SqliteDeleteCommand : SqliteCommandBase {

	public SqliteDeleteCommand() { }

	public SqliteDeleteCommand(Query query) {
		this.Query = query;
	}

    public override SqliteCommand BuildCommand() {
		var cmd = new SqliteCommand();
		StringBuilder sql = new StringBuilder();

		if (!this.Query.Joins.IsEmpty())
			throw new DeleteDoesNotSupportJoinExpression();

        sql.Append("DELETE FROM ")
		    .Append(Quote(this.Query.Table));

		// where conditions
		var expr = this.ParseConditions(cmd, this.Query.Conditions);
		if (!String.IsNullOrEmpty(expr)) {
			sql.Append(" WHERE ").Append(expr);
		}

		cmd.CommandText = sql.ToString();
		return cmd;
	}
}
