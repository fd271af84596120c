/*
 * Builds a SELECT statement from a Query and records which result-column alias belongs to which
 * field. RenderQuery writes the clauses in SQL order (SELECT, FROM, joins, WHERE, GROUP BY,
 * HAVING, ORDER BY, LIMIT), skipping any that render empty. It stores the alias map produced by
 * ParseSelectedFields in _SelectedFields. The public accessors copy or invert that map, so they
 * reflect the most recent render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using System.Data;
using QuaraNo.Common.Extensions;
using QuaraNo.Orm.Entities;
using System.Transactions;
using QuaraNo.Orm.Exceptions;

namespace QuaraNo.Orm.Sqlite;
public class SqliteSelectCommand : SqliteCommandBase, DataAccessSelect {
	/// <summary>
	/// Null until RenderQuery runs; it is replaced on every render, and the accessors below read
	/// whatever the latest render stored.
	/// </summary>
	private Dictionary<string, iMetaDataField> _SelectedFields;
	/// <summary>
	/// Field mapping. Alias to field
	/// </summary>
	public Dictionary<string, iMetaDataField> SelectedFields => new Dictionary<string, iMetaDataField>(_SelectedFields);
	/// <summary>
	/// Field mapping. Field to alias
	/// </summary>
	public Dictionary<iMetaDataField, string> FieldAliasing {
		// Inverts the alias map into field-to-alias; Dictionary.Add throws ArgumentException if
		// two aliases point to the same field.
		get {
			var aliasing = new Dictionary<iMetaDataField, string>();
			foreach (var item in _SelectedFields)
				aliasing.Add(item.Value, item.Key);
			return aliasing;
		}
	}

	/// <summary>
	/// Collects the mapped fields by looking each alias key up in the map.
	/// </summary>
	public List<iMetaDataField> FieldList {
		get {
			var list = new List<iMetaDataField>();
			foreach (string item in _SelectedFields.Keys)
				list.Add(_SelectedFields[item]);
			return list;
		}
	}

	public SqliteSelectCommand(SqliteProvider provider, Query query) {
		_provider = provider;
		this.Query = query;
	}

    /// <summary>
    /// Only the SQL text is used here, because RenderQuery already added every parameter to cmd
    /// while rendering.
    /// </summary>
    public override SqliteCommand BuildCommand() {
		var cmd = new SqliteCommand();
		var rawSql = this.RenderQuery(cmd);
		cmd.CommandText = rawSql.Item1;
		return cmd;
	}

	public (string, Dictionary<string, iMetaDataField>) RenderQuery(SqliteCommand command) {
		StringBuilder sql = new StringBuilder();

		sql.Append("SELECT ");

		this._SelectedFields = this.ParseSelectedFields(command, sql, this.Query);

		// An aliased table is written as the quoted real table followed by its alias name, which
		// is appended unquoted.
		if (this.Query.Table is MetaDataAliasTable aliasTable) {
			sql.Append(" FROM ")
				.Append(Quote(aliasTable.AliasedTable)).Append(" ") // add actual table
				.Append(aliasTable.Name).Append(" ");
		}
		else
			sql.Append(" FROM ").Append(Quote(this.Query.Table));

		string expr;

		// any join	
		if (this.Query.Joins != null && this.Query.Joins.Count > 0) {
			// Joins are rendered relative to the query's base table and placed straight after
			// FROM.
			sql.Append(" ").Append(this.ParseJoin(command, this.Query.Table, this.Query.Joins));
		}

		// where conditions
		expr = this.ParseConditions(command, this.Query.Conditions);
		if (!String.IsNullOrEmpty(expr)) {
			sql.Append(" WHERE ").Append(expr);
		}

		// group by
		expr = this.ParseGroupBy(command, this.Query.GroupBy);
		if (!String.IsNullOrEmpty(expr) && expr.Length > 0) {
			sql.Append(" GROUP BY ").Append(expr);
		}

		// having
		expr = this.ParseConditions(command, this.Query.Having);
		if (!String.IsNullOrEmpty(expr) && expr.Length > 0) {
			sql.Append(" HAVING ").Append(expr);
		}

		// order by
		expr = this.ParseOrderBy(command, this.Query.OrderBy);
		if (!String.IsNullOrEmpty(expr) && expr.Length > 0) {
			sql.Append(" ORDER BY ").Append(expr);
		}

		// limit
		expr = this.ParseLimit(command, this.Query.Limit);
		if (!String.IsNullOrEmpty(expr) && expr.Length > 0) {
			sql.Append(" LIMIT ").Append(expr);
		}

		// RenderQuery sets the text on the command it was given, so a caller that supplies its own
		// command gets the text without calling BuildCommand.
		command.CommandText = sql.ToString();
		return (sql.ToString(), this._SelectedFields);
    }

    /// <summary>
    /// Writes one select-list entry per distinct field and records it in the map under the alias
    /// that names its result column. The type tests run in a fixed order, and the first match
    /// decides how the field is rendered.
    /// </summary>
    protected virtual Dictionary<string, iMetaDataField> ParseSelectedFields(SqliteCommand command, StringBuilder sql, Query query) {
		int counter = 0;
		string? aliasing = null;
		bool uniqueAlias = true;
		// By default plain, converted and aggregated fields get _fldN aliases; with
		// SQLDontUseUniqueAlias set they are aliased by their own field name instead.
		if(query.QueryOptions != null && query.QueryOptions.SQLDontUseUniqueAlias) uniqueAlias = false;
		Dictionary<string, iMetaDataField> selectedFields = new Dictionary<string, iMetaDataField>();
		var fields = query.Fields;
		// With no explicit field list, every field of the query's table is selected.
		if(fields == null || fields.Count == 0){
			fields = new MetaDataFieldCollection(query.Table);
		}
		// Distinct drops repeated field objects. Counter is incremented before any alias is made,
		// so the first field gets _fld1 and the third gets _fld3.
		foreach (iMetaDataField imdf in fields.ToList().Distinct()) {
			if (counter++ > 0)
				sql.Append(", ");

			// Renders COALESCE over the listed fields in their order and aliases it by the
			// coalesce field's own name; an empty list throws.
			if (imdf is MetaDataCoalesceField mdcf) { // coalesce field
				if (mdcf.Fields.IsEmpty())
					throw new Exception("No fields available for coalesce field reference");
				int m = 0;
				sql.Append("COALESCE(");
				foreach (var fld in mdcf.Fields)
					sql.Append(m++ > 0 ? "," : string.Empty).Append(Quote(fld));
				sql.Append(")");
				sql.Append(" AS ").Append(Quote(mdcf.Name));
				selectedFields.Add(mdcf.Name, imdf);
			}
			else {
				if (imdf is MetaDataExpression) {// expression
                    MetaDataExpression mde = (MetaDataExpression)imdf;

					// A value expression that begins with select, in any letter case, is a
					// subquery, and is wrapped in parentheses so it can stand in the select list.
					bool useSqExpr = mde.ValueExpression.StartsWith("select", StringComparison.OrdinalIgnoreCase);
					if(useSqExpr) sql.Append("(");
					sql.Append(mde.ValueExpression);
					if(useSqExpr) sql.Append(")");

					// expressions are unnamed (_fld0), use counter value to identify column
					if (String.IsNullOrEmpty(aliasing = mde.Name)) {
						// failed to allocate an alias name, don't include expression
						if ((aliasing = this.UniqueAlias(counter)) == null)
							continue;
					}

					sql.Append(" AS ").Append(Quote(aliasing));
					selectedFields.Add(aliasing, imdf);
				}
				else {
					// An inline condition renders as a parenthesised expression, and its result
					// column is named by the alias field's Name.
					if (imdf is MetaDataFieldConditionAlias) { // condition (inline)
						MetaDataFieldConditionAlias alias = imdf as MetaDataFieldConditionAlias;
						sql.Append("(")
							.Append(this.ParseInlineCondition(command, alias.Condition))
							.Append(")")
							.Append(" as ").Append(Quote(alias.Name));
						selectedFields.Add(alias.Name, imdf);
					}
					else {
						if (imdf is MetaDataFieldWithConversion) { // field with conversion
							MetaDataFieldWithConversion mdfc = (MetaDataFieldWithConversion)imdf;
							aliasing = uniqueAlias ? UniqueAlias(counter) : imdf.Name;
							// Each conversion wraps the quoted column; for example, IsNull for the
							// second field renders (<quoted column> IS NULL) as _fld2. Any other
							// conversion throws NotImplementedException.
							switch (mdfc.Conversion) {
								case FieldConversion.IsNull:
									sql.AppendFormat("({0} IS NULL)", Quote(imdf, true)).Append(" as ").Append(aliasing);
									selectedFields.Add(aliasing, imdf);
									break;
								case FieldConversion.IsNotNull:
									sql.AppendFormat("({0} IS NOT NULL)", Quote(imdf, true)).Append(" as ").Append(aliasing);
									selectedFields.Add(aliasing, imdf);
									break;
								case FieldConversion.Date:
									sql.AppendFormat("DATE({0})", Quote(imdf, true)).Append(" as ").Append(aliasing);
									selectedFields.Add(aliasing, imdf);
									break;
								default:
									throw new NotImplementedException();
							}
						}
						else {
							if (imdf is MetaDataFieldWithAggregation) { // aggregation
								MetaDataFieldWithAggregation mdfa = (MetaDataFieldWithAggregation)imdf;
								aliasing = uniqueAlias ? UniqueAlias(counter) : imdf.Name;
								switch (mdfa.Aggregation) {
									case FieldAggregation.GroupConcat:
										sql.AppendFormat("GROUP_CONCAT(distinct {0} separator '{1}')", Quote(imdf, true), GroupConcatSeparator).Append(" as ").Append(aliasing);
										selectedFields.Add(aliasing, imdf);
										break;
									case FieldAggregation.DistinctCount:
										sql.AppendFormat("COUNT(DISTINCT({0}))", Quote(imdf, true)).Append(" as ").Append(aliasing);
										selectedFields.Add(aliasing, imdf);
										break;
									case FieldAggregation.Distinct:
										sql.AppendFormat("DISTINCT({0})", Quote(imdf, true)).Append(" as ").Append(aliasing);
										selectedFields.Add(aliasing, imdf);
										break;
									case FieldAggregation.Count:
										sql.AppendFormat("COUNT({0})", Quote(imdf, true)).Append(" as ").Append(aliasing);
										selectedFields.Add(aliasing, imdf);
										break;
									case FieldAggregation.Sum:
										// With a condition, the sum is taken over the rendered
										// condition expression instead of over the column itself.
										if (mdfa.Condition != null) {
											sql.AppendFormat("SUM({0})", ParseCondition(command, mdfa.Condition)).Append(" as ").Append(aliasing);
											selectedFields.Add(aliasing, imdf);
											break;
										}
										sql.AppendFormat("SUM({0})", Quote(imdf, true)).Append(" as ").Append(aliasing);
										selectedFields.Add(aliasing, imdf);
										break;
									case FieldAggregation.Year:
										sql.AppendFormat("YEAR({0})", Quote(imdf, true)).Append(" as ").Append(aliasing);
										selectedFields.Add(aliasing, imdf);
										break;
									case FieldAggregation.Max:
										sql.AppendFormat("MAX({0})", Quote(imdf, true)).Append(" as ").Append(aliasing);
										selectedFields.Add(aliasing, imdf);
										break;
									case FieldAggregation.Min:
										sql.AppendFormat("MIN({0})", Quote(imdf, true)).Append(" as ").Append(aliasing);
										selectedFields.Add(aliasing, imdf);
										break;
									default:
										throw new NotImplementedException();
								}
							}
							else {
								if (imdf is iMetaDataAliasField) { // alias field
									iMetaDataAliasField imdaf = imdf as iMetaDataAliasField;
									// The aliased field's StrongName is written as the source
									// expression without quoting, and the alias field's quoted
									// name names the result column.
									sql.Append(imdaf.AliasedField.StrongName).Append(" as ").Append(Quote(imdaf.Name));
									selectedFields.Add(imdaf.Name, imdf);
								}
								else {
									// A regular field renders as its quoted column followed by its
									// alias, for example <quoted column> as _fld3 for the third
									// field under unique aliasing.
									if (imdf != null) { // default to regular field
										if (uniqueAlias)
											aliasing = UniqueAlias(counter);
										else
											aliasing = imdf.Name;
										sql.Append(Quote(imdf, true)).Append(" as ").Append(aliasing);
										selectedFields.Add(aliasing, imdf);
									}
								}
							}
						}
					}
				}
			}
		}
		return selectedFields;
	}

	/// <summary>
	/// Aliases are _fld followed by the counter. An override that returns null makes the expression
	/// branch drop an unnamed expression.
	/// </summary>
	protected virtual string UniqueAlias(int counter) {
		return string.Format("_fld{0}", counter);
	}

	/// <summary>
	/// A ConditionMatch is rendered by the base match renderer with its inline flag set. Any other
	/// condition is wrapped in a one-item collection so it renders the same way as a WHERE clause.
	/// </summary>
	protected virtual string? ParseInlineCondition(SqliteCommand command, ICondition condition) {
		if (condition is ConditionMatch) {
			return base.ParseMatchCondition(command, (ConditionMatch)condition, true);
		}

		return base.ParseConditions(command, new ConditionCollection(condition));
	}

}
