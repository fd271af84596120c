/*
 * Builds an INSERT statement from table metadata and a collection of field values. BuildCommand
 * walks every field of the table and decides which ones to include. It hands each one to AddField,
 * which writes into two parallel builders so the column list and the VALUES list stay in the same
 * order.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using System.Data;
using QuaraNo.Orm.Exceptions;

namespace QuaraNo.Orm.Sqlite;
public class SqliteInsertCommand : SqliteCommandBase {
	private iMetaDataTable _table;


	public SqliteInsertCommand(SqliteProvider provider, iMetaDataTable MetaData, FieldValueCollection values) {
		_provider = provider;
		_table = MetaData;
		this.Values = values;
	}

	public FieldValueCollection Values { get; set; }

	public override SqliteCommand BuildCommand() {
        SqliteCommand cmd = new SqliteCommand();
		StringBuilder sql = new StringBuilder();
		StringBuilder fld = new StringBuilder();
		StringBuilder val = new StringBuilder();
		int fldCount = 0;

		sql.AppendFormat("INSERT INTO {0} ", Quote(_table));

		// add provided field values
		foreach (iMetaDataField field in _table) {
			FieldValue fieldValue = Values[field];

			// if field is autoincrement or generated value skip, unless explicit value is given
			if (!(field.PrimaryKey | field.Automatically)
					|| (fieldValue != null && fieldValue.IsDirty && !IsDataSourceValue(fieldValue))) {

				// The counter increments after the test, so a separator goes before every column
				// except the first.
				if (fldCount++ > 0) {
					fld.Append(", ");
					val.Append(", ");
				}
				// When fieldValue is null, ?. passes null, and AddField writes the literal null
				// for that column.
				AddField(cmd, field, fieldValue?.Value, fld, val);
			}
		}

		sql.Append("(").Append(fld.ToString()).Append(") VALUES (").Append(val.ToString()).Append(")");
		cmd.CommandText = sql.ToString();
		return cmd;
	}
	/// <summary>
	/// Checks the value's kind in order. Raw expressions and rendered SqlExpression text are
	/// inlined, field references become quoted column names, null and DBNull become the literal
	/// null, and anything else becomes a bound parameter. Only the parameter case returns a name;
	/// all others return null.
	/// </summary>
	protected virtual string? AddField(SqliteCommand command, iMetaDataField imdf,
		object? value, StringBuilder fieldStr, StringBuilder valueStr) {
		if (value is FieldValueExpression) {
			fieldStr.Append(Quote(imdf, true));
			valueStr.Append(((FieldValueExpression)value).Expression);
		}
		else {
			if (value is SqlExpression expr) {
				string eval = this.RenderSqlExpression(command, expr);
				fieldStr.Append(Quote(imdf));
				valueStr.Append(eval);
        }
			else {
				if (value is iMetaDataField) {
					fieldStr.Append(Quote(imdf, true));
					valueStr.Append(Quote((iMetaDataField)value, true));
        }
				else {
					if (value is ConditionValueFieldReference) {
						fieldStr.Append(Quote(imdf, true));
						valueStr.Append(Quote(((ConditionValueFieldReference)value).Field, true));
					}
					else {
						if (value == null || value == DBNull.Value) {
							fieldStr.Append(Quote(imdf, false));
							valueStr.Append("null");
						}
						else {
							var paramName = this.AddParameter(command, imdf.FieldType, value);
							fieldStr.Append(Quote(imdf, false));
							valueStr.Append(paramName);
							return paramName;
						}
					}
				}
			}
		}
		return null;
	}
}
