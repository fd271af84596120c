/*
 * Builds an UPDATE statement for a single table from the dirty values in a FieldValueCollection,
 * followed by optional WHERE, ORDER BY and LIMIT clauses. Queries with joins throw. Primary-key
 * columns are left out of SET when the provider's features disallow key updates. AddField renders
 * each assignment according to the kind of value it holds.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using System.Data;
using QuaraNo.Orm.Exceptions;
using Microsoft.Extensions.Logging;

namespace QuaraNo.Orm.Sqlite;
public class SqliteUpdateCommand : SqliteCommandBase {

	public SqliteUpdateCommand(SqliteProvider provider, Query query, FieldValueCollection values) {
		_provider = provider;
		this.Query = query;
		this.Values = values;
	}

	public FieldValueCollection Values { get; set; }

	public override SqliteCommand BuildCommand() {
		var cmd = new SqliteCommand();
		StringBuilder sql = new StringBuilder();

		string expr = null;
		int fldCount = 0;

		// When the provider disallows key updates, a dirty primary-key value is silently dropped
		// from SET instead of being rejected.
		bool pkOverride = !_provider.Features.PrimaryKeyUpdateAllowed;

		sql.Append("UPDATE ").Append(Quote(this.Query.Table));

		if (this.Query.Joins != null && this.Query.Joins.Count > 0) {
			throw new Exception("Join in update is not supported");
		}

		sql.Append(" SET ");
		// field values
		foreach (FieldValue fv in Values) {
			iMetaDataField fld = fv.MetaData;
			// Values that are not dirty are skipped, so only changed fields appear in SET.
			if ((fv.IsDirty) && !(fld.PrimaryKey && pkOverride)) {

				if (fldCount++ > 0) {
					sql.Append(", ");
				}
				AddField(cmd, fld, fv, sql);
			}
		}
		// With no value to set no statement is written, and the command text stays empty.
		if (fldCount == 0) {
			return cmd;
		}

		// where conditions
		expr = this.ParseConditions(cmd, this.Query.Conditions);
		if (!String.IsNullOrEmpty(expr)) {
			sql.Append(" WHERE ").Append(expr);
		}

		// order by
		expr = this.ParseOrderBy(cmd, this.Query.OrderBy);
		if (!String.IsNullOrEmpty(expr)) {
			sql.Append(" ORDER BY ").Append(expr);
		}

		// limit
		expr = this.ParseLimit(cmd, this.Query.Limit);
		if (!String.IsNullOrEmpty(expr)) {
			sql.Append(" LIMIT ").Append(expr);
		}

		cmd.CommandText = sql.ToString();
		return cmd;
	}

	/// <summary>
	/// Value kinds are tested in order. Raw expressions and rendered SqlExpression text are
	/// inlined, field references become quoted columns, a value marked isNull becomes =null, and
	/// anything else is bound as a parameter typed by the field.
	/// </summary>
	protected virtual void AddField(SqliteCommand command, iMetaDataField imdf, FieldValue fv, StringBuilder sql) {
		string param = null;
        if (fv.Value is FieldValueExpression) {
			sql.Append(Quote(imdf, false)).Append("=")
				.Append(((FieldValueExpression)fv.Value).Expression);
			return;
		}
        if (fv.Value is SqlExpression) {
            param = this.RenderSqlExpression(command, fv.Value as SqlExpression);
			sql.Append(Quote(imdf, false)).Append("=").Append(param);
			return;
        }
        if (fv.Value is iMetaDataField) {
			sql.Append(Quote(imdf, false)).Append("=")
				.Append(Quote((iMetaDataField)fv.Value, true));
			return;
		}
		if (fv.Value is ConditionValueFieldReference) {
			sql.Append(Quote(imdf, false)).Append("=")
				.Append(Quote(((ConditionValueFieldReference)fv.Value).Field, true));
			return;
		}

		if (fv.isNull) {
			sql.Append(Quote(imdf, false)).Append("=null");
		}
		else {
			param = this.AddParameter(command,
				imdf.FieldType, fv);
			sql.Append(Quote(imdf, false)).Append("=").Append(param);
		}
	}
	/// <summary>
	/// Renders MaxRows alone. For example, MaxRows 10 gives "10" and BuildCommand appends LIMIT 10;
	/// a null limit or a MaxRows of zero or less gives an empty string, so no LIMIT clause is
	/// written.
	/// </summary>
	protected override string? ParseLimit(SqliteCommand command, Limit limit) {
		StringBuilder sql = new StringBuilder();

		if (limit != null && limit.MaxRows > 0) {
			sql.Append(limit.MaxRows.ToString());
		}
		return sql.ToString();
	}
}
