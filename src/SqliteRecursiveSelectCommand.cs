/*
 * Builds a WITH RECURSIVE query that walks a self-referencing table, starting from the rows whose
 * key field equals a given value. The anchor SELECT reads the start rows under one table alias.
 * The recursive SELECT joins further rows under a second alias onto the rows already found. An
 * optional extra condition is rewritten onto each alias so it filters both parts. The shorter
 * overloads use one field for the selected, key and parent roles and pass no condition or the
 * given one.
 */
using System;
using System.Text;
using Microsoft.Data.Sqlite;
using System.Transactions;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm.Sqlite;
public class SqliteRecursiveSelectCommand : SqliteCommandBase {

	public SqliteRecursiveSelectCommand(SqliteProvider provider) {
		_provider = provider;
	}

	public virtual SqliteCommand RecursiveListCommand(iMetaDataField keyField, iMetaDataField pkField, object keyValue) {
		return this.RecursiveListCommand(keyField, keyField, keyField, pkField, keyValue, null);
	}

	public virtual SqliteCommand RecursiveListCommand(iMetaDataField keyField, iMetaDataField pkField, object keyValue, ICondition additionalCondition) {
		return this.RecursiveListCommand(keyField, keyField, keyField, pkField, keyValue, additionalCondition);
	}

	public virtual SqliteCommand RecursiveListCommand(iMetaDataField selectedField, iMetaDataField keyField, iMetaDataField parentField, iMetaDataField childField, object keyValue) {
		return this.RecursiveListCommand(selectedField, keyField, parentField, childField, keyValue, null);
	}

	public virtual SqliteCommand RecursiveListCommand(iMetaDataField selectedField, iMetaDataField keyField, iMetaDataField parentField, iMetaDataField childField, object keyValue, ICondition? additionalCondition) {
		SqliteCommand cmd = new SqliteCommand();
		var sql = new StringBuilder();

		// The parent and child fields must belong to the same table, because both SELECTs read
		// that one table under two aliases.
		if (childField.Parent != parentField.Parent)
			throw new Exception("RecursiveList requires 2 fields of the same table");

		// The key value is bound before any condition parameters are rendered, so its parameter is
		// the first one added to the command.
		string keyvalueParam = this.AddParameter(cmd, keyValue);

		string parentTableAlias = "parentTbl";
		string childTableAlias = "childTbl";
		string keyAlias = "ky_fld";
		string ancestorTableAlias = "o";

		var parentAliasTable = new MetaDataAliasTable(parentTableAlias, parentField.Parent);
		var childAliasTable = new MetaDataAliasTable(childTableAlias, childField.Parent);

		// Each row carries sl_fld (the selected field), ky_fld (the parent field) and pk_fld (the
		// child field), and the recursive step joins ancestor.ky_fld to the child field. For
		// example, with parentField ParentId and childField Id, a found row whose ParentId is 7
		// pulls in the row whose Id is 7. Each step therefore climbs one level until no row
		// matches.
		sql.AppendLine("WITH RECURSIVE ancestor AS (")
			.AppendLine($"	SELECT {this.Quote(parentTableAlias, selectedField)} as sl_fld, {this.Quote(parentTableAlias, parentField)} as {keyAlias}, {this.Quote(parentTableAlias, childField)} as pk_fld " +
				$"FROM {this.Quote(parentField.Parent)} as {parentTableAlias} WHERE {this.Quote(keyField)} = {keyvalueParam}")
			.AppendLine(ParseConditionsWithAliasToSql(cmd, additionalCondition, parentAliasTable) ?? string.Empty)

			.AppendLine($"	UNION ALL")
			.AppendLine($"	SELECT {this.Quote(childTableAlias, selectedField)} as sl_fld, {this.Quote(childTableAlias, parentField)} as {keyAlias}, {this.Quote(childTableAlias, childField)} as pk_fld")
			.AppendLine($"	FROM {this.Quote(childField.Parent)} {childTableAlias}")
			.AppendLine($"	INNER JOIN ancestor {ancestorTableAlias}")
			.AppendLine($"		ON {this.Quote(ancestorTableAlias, keyAlias)}={this.Quote(childTableAlias, childField)}")
			.AppendLine(ParseWhereConditionsWithAliasToSql(cmd, additionalCondition, childAliasTable) ?? string.Empty)
			.AppendLine(")")
			.AppendLine($"SELECT * FROM ancestor;")
			;

		cmd.CommandText = sql.ToString();
		return cmd;
	}

	/// <summary>
	/// Serves the recursive SELECT, which has no WHERE of its own, so the rewritten condition opens
	/// one. A null condition gives null and empty rendered text gives an empty string; both append
	/// as an empty line.
	/// </summary>
	protected virtual string? ParseWhereConditionsWithAliasToSql(SqliteCommand command, ICondition? condition, iMetaDataTable alias) {
		if (condition == null)
			return null;
		ICondition? conditionWithAlias = this.RewriteConditionsToAliasTable(condition, alias);
		string conditionStr = this.ParseConditionToString(command, conditionWithAlias);
		if (conditionStr != null && conditionStr.Length > 0)
			return $" WHERE {conditionStr}";
		return "";
	}

	/// <summary>
	/// Serves the anchor SELECT, which already filters on the key with WHERE. The rewritten
	/// condition is therefore joined with AND inside parentheses, so its own OR terms stay grouped.
	/// </summary>
	protected virtual string? ParseConditionsWithAliasToSql(SqliteCommand command, ICondition? condition, iMetaDataTable alias) {
		if (condition == null)
			return null;
		ICondition? conditionWithAlias = this.RewriteConditionsToAliasTable(condition, alias);
		string conditionStr = this.ParseConditionToString(command, conditionWithAlias);
		if (conditionStr != null && conditionStr.Length > 0) {
			return $" AND ({conditionStr})";
		}
		return "";
	}

	/// <summary>
	/// A ConditionCollection is rendered as a group through ParseConditions. Any other non-null
	/// condition goes through ParseCondition, and null yields null.
	/// </summary>
	protected virtual string? ParseConditionToString(SqliteCommand command, ICondition conditions) {
		if (conditions is ConditionCollection col)
			return this.ParseConditions(command, col);
		else {
			if (conditions != null) {
				return this.ParseCondition(command, conditions);
			}
			else
				return null;
		}
	}

}
