/*
 * Turns the ORM's query objects (tables, fields, joins, conditions, ordering, grouping, limits and
 * small SQL expressions) into SQLite SQL text fragments, which a derived command puts together
 * into a statement. Every literal value goes through AddParameter. AddParameter adds the value to
 * the SqliteCommand passed in and returns a name such as $par0, built from that command's current
 * parameter count, so each fragment must be rendered against the command that will execute the
 * resulting SQL. Conditions flow from ParseConditions into ParseCondition,
 * ParseConditionExpression or ParseConditionFieldEqual, and these build their text with Quote and
 * ConditionTypeToString. Subquery joins render a whole nested select through SqliteSelectCommand
 * and share this instance's aliasCounter to name subqueries that have no alias.
 */
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;
using QuaraNo.Orm.Entities;
using QuaraNo.Orm.Exceptions;

// ReSharper disable once CheckNamespace
namespace QuaraNo.Orm.Sqlite;

/// <summary>
/// Base for SQLite command builders: holds the provider and query, and supplies the quoting and
/// clause-rendering helpers that derived commands call while building their SQL.
/// </summary>
public abstract class SqliteCommandBase : ProviderCommandBase
{
    #region Properties

    /// <summary>
    /// Separator written into the GROUP_CONCAT text produced by AppendAggregatorExpression and
    /// ParseGroupBy.
    /// </summary>
    public const string GroupConcatSeparator = ",";

    /// <summary>
    /// Passed to each nested SqliteSelectCommand created for a subquery join, so the subquery
    /// renders with the same provider.
    /// </summary>
    protected virtual SqliteProvider _provider { get; set; }

    public Query Query { get; set; }

    /// <summary>
    /// Incremented once for each subquery join that lacks a TableAlias, giving alias1, alias2 and
    /// so on; nothing in this class resets it, so numbering keeps rising across renders made with
    /// the same instance.
    /// </summary>
    protected int aliasCounter = 0;

    #endregion

    public virtual SqliteCommand BuildCommand()
    {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// Produces the double-quoted table name, e.g. a table named orders becomes "orders"; a table
    /// whose Database is set is rejected with an exception rather than being prefixed with a
    /// database name.
    /// </summary>
    public virtual string Quote(iMetaDataTable table)
    {
        if (!string.IsNullOrEmpty(table.Database))
            throw new System.Exception("Table (alternate) database name not supported");
        return "\"" + table.Name + "\"";
    }

    /// <summary>
    /// Square-bracket form with no table prefix: a field named total becomes [total].
    /// ExpressionValueAsParameter relies on this form for field operands.
    /// </summary>
    public virtual string Quote(iMetaDataField field)
    {
        return "[" + field.Name + "]";
    }

    /// <summary>
    /// Delegates to the two-string overload, so the result has the form "tableName"."fieldName".
    /// </summary>
    public virtual string Quote(string tableName, iMetaDataField field)
    {
        return Quote(tableName, field.Name);
    }

    /// <summary>
    /// Uses the table's Name, not its Database, so the result matches the two-string overload.
    /// </summary>
    public virtual string Quote(iMetaDataTable table, iMetaDataField field)
    {
        return Quote(table.Name, field.Name);
    }

    /// <summary>
    /// Example: ("orders", "id") gives "orders"."id", with each part double-quoted separately.
    /// </summary>
    public virtual string Quote(string tableName, string fieldName)
    {
        return $"\"{tableName}\".\"{fieldName}\"";
    }

    /// <summary>
    /// Alias fields are always written bare. Otherwise, when strongname is true and the field has a
    /// Parent, the parent table's name is added as a prefix: field id of table orders gives
    /// "orders"."id", and either a false flag or a null Parent gives "id".
    /// </summary>
    public virtual string Quote(iMetaDataField field, bool strongname)
    {
        if (field is iMetaDataAliasField)
        {
            //idField aliases are unqualified, and need something between double quotes
            return "\"" + field.Name + "\"";
        }
        if (strongname && (field.Parent != null))
        {
            return $"\"{field.Parent.Name}\".\"{field.Name}\"";
        }
        else
            return "\"" + field.Name + "\"";
    }

    public virtual string Quote(string fieldname)
    {
        return "\"" + fieldname + "\"";
    }

    /// <summary>
    /// Renders the nested query with the same SqliteCommand, so the subquery's parameters land in
    /// the same collection and continue its $parN numbering. The caller has already written the
    /// JOIN keyword.
    /// </summary>
    protected virtual void RenderQueryJoin(SqliteCommand command, StringBuilder sql, QueryJoin queryJoin)
    {
        var subSql = new SqliteSelectCommand(_provider, queryJoin.Query).RenderQuery(command);

        // The prefix increment makes the first generated alias alias1 rather than alias0.
        var subQueryAlias = queryJoin.TableAlias ?? "alias" + ++aliasCounter;

        // Item2 pairs each output column name (Key) with its field (Value); the join field is
        // matched against Value to find the column name the outer query must reference.
        var joinToField = subSql.Item2.FirstOrDefault(m => m.Value == queryJoin.JoinField);
        // With no match, FirstOrDefault yields a default pair whose Key is null, which is how a
        // missing join field is detected here.
        if (joinToField.Key == null)
        {
            throw new OrmException("Subquery join field not found");
        }

        // Example: (SELECT ...) alias1 ON "alias1"."cust_id"="orders"."customer_id", followed by a
        // trailing space.
        sql.Append($"({subSql.Item1}) {subQueryAlias} ON {Quote(subQueryAlias, joinToField.Key)}={Quote(queryJoin.SubQueryField, true)} ");
    }

    /// <summary>
    /// Renders every join in JoinColl as one space-separated string, returning an empty string when
    /// JoinColl is null. The tables list holds the base table and is used to decide which side of a
    /// column-to-column join is the table being joined.
    /// </summary>
    protected virtual string ParseJoin(SqliteCommand command, iMetaDataTable Table, JoinCollection JoinColl)
    {
        List<iMetaDataTable> tables = [Table];

        StringBuilder Query = new();
        if (JoinColl != null)
        {
            foreach (IQueryJoin join in JoinColl)
            {
                if (Query.Length > 0)
                {
                    Query.Append(" ");
                }

                // A join type other than these three writes no keyword before the joined table.
                switch (join.Type)
                {
                    case JoinType.Inner:
                        Query.Append("INNER JOIN ");
                        break;
                    case JoinType.Left:
                        Query.Append("LEFT JOIN ");
                        break;
                    case JoinType.Right:
                        Query.Append("RIGHT JOIN ");
                        break;
                }

                // Dispatches on the join's runtime type; the cases are tried in order, and a join
                // that matches more than one is rendered by the first.
                switch (join)
                {
                    case QueryJoin innerSelectSubquery:
                        RenderQueryJoin(command, Query, innerSelectSubquery);
                        break;
                    case IQueryConditionJoin queryJoin:
                        {
                            iMetaDataTable joinTable = queryJoin.Table;
                            // An alias table is written as the real quoted table followed by its
                            // alias name, e.g. "customers" c.
                            if (joinTable is MetaDataAliasTable aliasTable)
                            {
                                Query.Append(Quote(aliasTable.AliasedTable))
                                     .Append(" ")
                                     .Append(aliasTable.Name);
                            }
                            else
                                Query.Append(Quote(joinTable));

                            // A single condition is wrapped in a new collection so ParseConditions
                            // can iterate it the same way as a full collection.
                            ConditionCollection Conditions = queryJoin.Condition as ConditionCollection ?? new ConditionCollection(queryJoin.Condition);
                            string tmp = ParseConditions(command, Conditions);

                            Query.Append(" ON (")
                                 .Append(tmp)
                                 .Append(")");
                        }
                        break;
                    case Join jt:
                        {
                            // Example: with base table orders, Column1 orders.customer_id and
                            // Column2 customers.id, Column1's parent is already listed, so
                            // customers is the table written after the JOIN keyword.
                            iMetaDataTable t = tables.Contains(jt.Column1.Parent) ? jt.Column2.Parent : jt.Column1.Parent;

                            if (t is MetaDataAliasTable aliasedTable)
                            {
                                Query.Append(Quote(aliasedTable.AliasedTable)).Append(" ").Append(aliasedTable.Name).Append(" ");
                            }
                            else
                            {
                                Query.Append(Quote(t)).Append(" ");
                            }

                            // The ON text puts Column2 first, e.g.
                            // "customers"."id"="orders"."customer_id", with the operator taken
                            // from SqliteProvider.JoinConditionToString.
                            Query.Append("ON ")
                                .Append(Quote(jt.Column2, true)).Append(SqliteProvider.JoinConditionToString(jt.JoinCondition)).Append(Quote(jt.Column1, true)).Append(" ");

                            // Extra conditions are added in parentheses, joined with AND when the
                            // collection's Where is And and with OR otherwise; an empty rendering
                            // adds nothing.
                            if ((jt.ConditionCollection != null) && (jt.ConditionCollection.Count > 0))
                            {
                                string tmp = ParseConditions(command, jt.ConditionCollection);

                                if (tmp.Length > 0)
                                {
                                    Query.Append((jt.ConditionCollection.Where == WhereCondition.And ? " AND " : " OR "))
                                         .Append("(").Append(tmp).Append(")");
                                }
                            }
                        }
                        break;
                }
            }
        }
        return Query.ToString();
    }

    /// <summary>
    /// Writes StrongName exactly as stored, without quoting, e.g. Sum on orders.total gives
    /// SUM(orders.total); an aggregation not listed here throws NotImplementedException.
    /// </summary>
    public virtual void AppendAggregatorExpression(StringBuilder builder, MetaDataFieldWithAggregation aggregation)
    {
        switch (aggregation.Aggregation)
        {
            case FieldAggregation.GroupConcat:
                // Produces GROUP_CONCAT(distinct x separator ','), using the class separator
                // constant.
                builder.AppendFormat("GROUP_CONCAT(distinct {0} separator '{1}')", aggregation.StrongName, GroupConcatSeparator);
                break;

            case FieldAggregation.Sum:
                builder.AppendFormat("SUM({0})", aggregation.StrongName);
                break;

            case FieldAggregation.Year:
                builder.AppendFormat("YEAR({0})", aggregation.StrongName);
                break;

            case FieldAggregation.Distinct:
                builder.AppendFormat("DISTINCT({0})", aggregation.StrongName);
                break;

            case FieldAggregation.DistinctCount:
                builder.AppendFormat("COUNT(DISTINCT({0}))", aggregation.StrongName);
                break;

            case FieldAggregation.Count:
                builder.AppendFormat("count({0})", aggregation.StrongName);
                break;

            case FieldAggregation.Max:
                builder.AppendFormat("MAX({0})", aggregation.StrongName);
                break;

            case FieldAggregation.Min:
                builder.AppendFormat("MIN({0})", aggregation.StrongName);
                break;

            default:
                throw new System.NotImplementedException();
        }
    }

    /// <summary>
    /// IsNull and IsNotNull become parenthesized true/false tests and Date wraps the field in
    /// DATE(); every other conversion throws NotImplementedException.
    /// </summary>
    public virtual void AppendMetaDataFieldWithConversion(StringBuilder builder, MetaDataFieldWithConversion conversion)
    {
        switch (conversion.Conversion)
        {
            case FieldConversion.IsNull:
                builder.AppendFormat("({0} IS NULL)", conversion.StrongName);
                break;

            case FieldConversion.IsNotNull:
                builder.AppendFormat("({0} IS NOT NULL)", conversion.StrongName);
                break;

            case FieldConversion.Date:
                builder.AppendFormat("DATE({0})", conversion.StrongName);
                break;

            default:
                throw new System.NotImplementedException();
        }
    }

    /// <summary>
    /// Renders each clause in order, separated by ", ", then wraps the whole list, e.g. a field
    /// orders.discount and the number 0 give COALESCE("orders"."discount", $par0). The dispatch
    /// uses the runtime type code: strings, numbers and other types with their own TypeCode take
    /// the default case and are bound with their own type.
    /// </summary>
    public virtual StringBuilder ParseCoalesce(SqliteCommand command, IEnumerable<object> clauses)
    {
        StringBuilder query = new StringBuilder();

        foreach (var item in clauses)
        {
            if (query.Length > 0)
            {
                query.Append(", ");
            }

            switch (System.Type.GetTypeCode(item.GetType()))
            {
                case TypeCode.Object:
                    // The wrapper types are tested before the plain field interfaces; the first
                    // type that matches decides how the clause is written.
                    if (item is MetaDataFieldWithAggregation fieldWithAggregation)
                    {
                        AppendAggregatorExpression(query, fieldWithAggregation);
                    }
                    else if (item is MetaDataFieldWithConversion fieldWithConversion)
                    {
                        AppendMetaDataFieldWithConversion(query, fieldWithConversion);
                    }
                    else if (item is MetaDataExpression expression)
                    {
                        // A named expression is written by its Name; otherwise its ValueExpression
                        // text goes in as is, unparameterized.
                        if (!string.IsNullOrEmpty(expression.Name))
                        {
                            query.Append(expression.Name);
                        }
                        else
                        {
                            query.Append(expression.ValueExpression);
                        }
                    }
                    else if (item is LiteralExpression literalExpression)
                    {
                        query.Append(literalExpression.Value);
                    }
                    else if (item is iEntityField ief)
                    {
                        query.Append(Quote(ief.Field, true));
                    }
                    else if (item is iMetaDataField imdf)
                    {
                        query.Append(Quote(imdf, true));
                    }
                    else
                    {
                        // Any other object is bound as its ToString text, not as the object
                        // itself.
                        string paramName = AddParameter(command, item.ToString());
                        query.Append(paramName);
                    }
                    break;

                case TypeCode.Empty:
                    break;

                // DBNull clauses add no text of their own.
                case TypeCode.DBNull:
                    break;

                default:
                    query.Append(AddParameter(command, item));
                    break;
            }
        }

        query.Insert(0, "COALESCE(");
        query.Append(")");

        return query;
    }

    /// <summary>
    /// Renders each ORDER BY entry separated by ", ", returning an empty string for a null or empty
    /// collection. Coalesce clauses take priority over the entry's field; plain fields are
    /// qualified only when UseStrongFieldNames is set. Example: a field orders.date with Desc and
    /// strong names gives "orders"."date" DESC.
    /// </summary>
    protected virtual string ParseOrderBy(SqliteCommand command, OrderByCollection orderBy)
    {
        StringBuilder Query = new StringBuilder();
        if ((orderBy != null) && (orderBy.Count > 0))
        {
            foreach (object o in orderBy)
            {
                if (Query.Length > 0)
                {
                    Query.Append(", ");
                }

                if (o is OrderByCollection.StoreOrderBy order)
                {
                    if (!order.clauses.IsEmpty())
                    {
                        Query.Append(ParseCoalesce(command, order.clauses));
                    }
                    else if (order.field is MetaDataFieldWithAggregation aggregation)
                    {
                        AppendAggregatorExpression(Query, aggregation);
                    }
                    else if (order.field is MetaDataFieldWithConversion fieldWithConversion)
                    {
                        AppendMetaDataFieldWithConversion(Query, fieldWithConversion);
                    }
                    else if (order.field is MetaDataExpression expression)
                    {
                        if (!string.IsNullOrEmpty(expression.Name))
                        {
                            Query.Append(expression.Name);
                        }
                        else
                        {
                            Query.Append(expression.ValueExpression);
                        }
                    }
                    else if (order.field != null)
                    {
                        Query.Append(Quote(order.field, orderBy.UseStrongFieldNames));
                    }
                    else
                    {
                        Query.Append(order.field.Name);
                    }

                    // Any direction other than Asc renders as DESC.
                    Query.Append(" ").Append((order.direction == OrderByDirection.Asc) ? "ASC" : "DESC");
                }
                else if (o is LiteralExpression literal)
                {
                    // Literal entries are written using their ToString text and get no direction.
                    Query.Append(o.ToString());
                }
            }
        }
        return Query.ToString();
    }

    /// <summary>
    /// Mirrors ParseOrderBy but for GROUP BY, returning an empty string for a null or empty
    /// GroupBy. Unlike ParseOrderBy, plain fields are written unquoted (StrongName or Name), and
    /// expressions always use ValueExpression, ignoring Name.
    /// </summary>
    protected virtual string ParseGroupBy(SqliteCommand command, GroupBy groupBy)
    {
        if ((groupBy != null) && (groupBy.Count > 0))
        {
            StringBuilder sb = new StringBuilder();

            // Iterates over a list copy of the GroupBy taken with ToList.
            var list = groupBy.ToList();
            foreach (var groupby in list)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                if (!groupby.clauses.IsEmpty())
                {
                    sb.Append(ParseCoalesce(command, groupby.clauses));
                }
                else
                {
                    if (groupby.field is MetaDataFieldWithAggregation aggregation)
                    {
                        // Produces the same text as AppendAggregatorExpression, so a change to one
                        // should be matched in the other to keep GROUP BY and ORDER BY output
                        // alike.
                        switch (aggregation.Aggregation)
                        {
                            case FieldAggregation.GroupConcat:
                                sb.AppendFormat("GROUP_CONCAT(distinct {0} separator '{1}')", aggregation.StrongName, GroupConcatSeparator);
                                break;

                            case FieldAggregation.Sum:
                                sb.AppendFormat("SUM({0})", aggregation.StrongName);
                                break;

                            case FieldAggregation.Year:
                                sb.AppendFormat("YEAR({0})", aggregation.StrongName);
                                break;

                            case FieldAggregation.Distinct:
                                sb.AppendFormat("DISTINCT({0})", aggregation.StrongName);
                                break;

                            case FieldAggregation.DistinctCount:
                                sb.AppendFormat("COUNT(DISTINCT({0}))", aggregation.StrongName);
                                break;

                            case FieldAggregation.Count:
                                sb.AppendFormat("count({0})", aggregation.StrongName);
                                break;

                            case FieldAggregation.Max:
                                sb.AppendFormat("MAX({0})", aggregation.StrongName);
                                break;

                            case FieldAggregation.Min:
                                sb.AppendFormat("MIN({0})", aggregation.StrongName);
                                break;

                            default:
                                throw new System.NotImplementedException();
                        }
                    }
                    else if (groupby.field is MetaDataFieldWithConversion fieldWithConversion)
                    {
                        // Same mapping as AppendMetaDataFieldWithConversion; other conversions
                        // throw.
                        switch (fieldWithConversion.Conversion)
                        {
                            case FieldConversion.IsNull:
                                sb.AppendFormat("({0} IS NULL)", fieldWithConversion.StrongName);
                                break;

                            case FieldConversion.IsNotNull:
                                sb.AppendFormat("({0} IS NOT NULL)", fieldWithConversion.StrongName);
                                break;

                            case FieldConversion.Date:
                                sb.AppendFormat("DATE({0})", fieldWithConversion.StrongName);
                                break;

                            default:
                                throw new System.NotImplementedException();
                        }
                    }
                    else if (groupby.field is MetaDataExpression expression)
                    {
                        sb.Append(expression.ValueExpression);
                    }
                    else if (groupBy.UseStrongFieldNames)
                    {
                        sb.Append(groupby.field.StrongName);
                    }
                    else
                    {
                        sb.Append(groupby.field.Name);
                    }
                }
            }

            return sb.ToString();
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns the LIMIT argument text only. When both values are positive it uses SQLite's
    /// offset-then-count form, e.g. StartRow 20 and MaxRows 10 give "20, 10"; MaxRows alone gives
    /// "10"; a StartRow with no positive MaxRows, or a null limit, gives an empty string.
    /// </summary>
    protected virtual string ParseLimit(SqliteCommand command, Limit limit)
    {
        StringBuilder sb = new StringBuilder();

        if (limit != null)
        {
            if ((limit.StartRow > 0) && (limit.MaxRows > 0))
            {
                sb.Append(limit.StartRow.ToString()).Append(", ").Append(limit.MaxRows.ToString());
            }
            else if (limit.MaxRows > 0)
            {
                sb.Append(limit.MaxRows.ToString());
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Word operators carry surrounding spaces and symbolic ones carry none, because callers place
    /// the result directly between operands. Ignore and IgnoreIfNull reuse IS NULL and IS NOT NULL;
    /// ParseCondition puts these after its boolean wrapper. An unlisted type throws
    /// UnknownConditionTypeException.
    /// </summary>
    public virtual string ConditionTypeToString(ConditionType condition)
    {
        string result = "";
        switch (condition)
        {
            case ConditionType.Like:
                result = " LIKE ";
                break;

            case ConditionType.Equal:
                result = "=";
                break;

            case ConditionType.NotEqual:
                result = "!=";
                break;

            case ConditionType.GreaterThan:
                result = ">";
                break;

            case ConditionType.GreaterThanEqualTo:
                result = ">=";
                break;

            case ConditionType.LessThan:
                result = "<";
                break;

            case ConditionType.LessThanEqualTo:
                result = "<=";
                break;

            case ConditionType.NotInArray:
                result = " NOT IN ";
                break;

            case ConditionType.InArray:
                result = " IN ";
                break;

            case ConditionType.IsNull:
            case ConditionType.Ignore:
                result = " IS NULL ";
                break;

            case ConditionType.IsNotNull:
            case ConditionType.IgnoreIfNull:
                result = " IS NOT NULL ";
                break;

            case ConditionType.RegEx:
                result = " REGEXP ";
                break;

            case ConditionType.RegExNot:
                result = " NOT REGEXP ";
                break;

            default:
                throw new UnknownConditionTypeException();
        }

        return result;
    }

    /// <summary>
    /// Joins the rendered conditions with each item's own Where (AND for And, OR otherwise). The
    /// connector is written only between two non-empty fragments, so the first item's Where never
    /// appears. Example: a=1 (And) then b=2 (Or) gives "t"."a"=$par0 collate nocase OR
    /// "t"."b"=$par1 collate nocase.
    /// </summary>
    protected virtual string ParseConditions(SqliteCommand command, ConditionCollection conditions)
    {
        StringBuilder Query = new StringBuilder();
        string tmp;

        foreach (ICondition qi in conditions)
        {
            System.Type type = qi.GetType();
            // Types are compared exactly, so a subclass of one of these condition types falls
            // through to ParseCondition.
            if (type == typeof(ConditionCollection))
            {
                // Empty nested collections, and nested collections that render to nothing, are
                // skipped entirely; non-empty ones are parenthesized with a trailing space.
                if (((ConditionCollection)qi).Count > 0)
                {
                    tmp = ParseConditions(command, (ConditionCollection)qi);
                    if (tmp.Length > 0)
                    {
                        if (Query.Length > 0)
                        {
                            Query.Append((qi.Where == WhereCondition.And ? " AND " : " OR "));
                        }

                        Query.Append("(").Append(tmp).Append(") ");
                    }
                }
            }
            else if (type == typeof(ConditionExpression))
            {
                tmp = ParseConditionExpression(command, (ConditionExpression)qi);
                if (tmp.Length > 0)
                {
                    if (Query.Length > 0)
                    {
                        Query.Append((qi.Where == WhereCondition.And ? " AND " : " OR "));
                    }
                    Query.Append(tmp);
                }
            }
            else if (type == typeof(ConditionMatch))
            {
                // ParseMatchCondition always throws here, so any ConditionMatch in a collection
                // aborts rendering unless a derived class overrides it.
                tmp = ParseMatchCondition(command, (ConditionMatch)qi);
                if (tmp.Length > 0)
                {
                    if (Query.Length > 0)
                    {
                        Query.Append((qi.Where == WhereCondition.And ? " AND " : " OR "));
                    }
                    Query.Append(tmp);
                }
            }
            else if (type == typeof(ConditionFieldEqual))
            {
                tmp = ParseConditionFieldEqual(command, qi as ConditionFieldEqual);
                if (tmp.Length > 0)
                {
                    if (Query.Length > 0)
                    {
                        Query.Append((qi.Where == WhereCondition.And ? " AND " : " OR "));
                    }

                    Query.Append(tmp);
                }
            }
            else
            {
                tmp = ParseCondition(command, qi);
                if (tmp.Length > 0)
                {
                    if (Query.Length > 0)
                    {
                        Query.Append((qi.Where == WhereCondition.And ? " AND " : " OR "));
                    }

                    Query.Append(tmp);
                }
            }
        }

        return Query.ToString();
    }

    /// <summary>
    /// The parameter type comes from the value's runtime type; GetType is called on Value, so a
    /// null Value cannot go through this overload.
    /// </summary>
    protected virtual string AddParameter(SqliteCommand command, object Value)
    {
        return AddParameter(command, Value.GetType(), Value);
    }

    /// <summary>
    /// Binds the value using the field's declared FieldType rather than the value's own type.
    /// </summary>
    protected virtual string AddParameter(SqliteCommand command, iMetaDataField imdf, object Value)
    {
        return AddParameter(command, imdf.FieldType, Value);
    }

    /// <summary>
    /// A FieldValue marked isNull is bound as DBNull.Value; otherwise its Value is bound with the
    /// metadata field's type.
    /// </summary>
    protected virtual string AddParameter(SqliteCommand command, FieldValue Value)
    {
        return AddParameter(command, Value.MetaData.FieldType, Value.isNull ? System.DBNull.Value : Value.Value);
    }

    /// <summary>
    /// The name comes from the current parameter count, so on an empty command the first call
    /// returns $par0 and the next $par1. A FieldValue is unwrapped to its Value first. Enum values
    /// are bound as their name text when the type is exactly Enum, or when a string-typed field
    /// receives an enum, e.g. DayOfWeek.Monday becomes "Monday".
    /// </summary>
    protected virtual string AddParameter(SqliteCommand command, System.Type type, object value)
    {
        var paramName = $"$par{command.Parameters.Count}";

        if (value is FieldValue)
            value = ((FieldValue)value).Value;

        if (type == typeof(Enum) && value != null)
        {
            command.Parameters.AddParameterWithFixedValue(paramName, value.ToString());
        }
        else if (type == typeof(string) && value is Enum)
        {
            command.Parameters.AddParameterWithFixedValue(paramName, value.ToString());
        }
        else
        {
            command.Parameters.AddParameterWithFixedValue(paramName, value);
        }

        return paramName;
    }

    protected virtual string ParseCondition(SqliteCommand command, ICondition qi)
    {
        return ParseCondition(command, qi, false);
    }

    /// <summary>
    /// Builds one comparison. A field-reference value compares two quoted columns; a value
    /// expression is written inside parentheses; in every other case the left side is chosen below
    /// and, when the condition type takes a value, parameters are added.
    /// </summary>
    protected virtual string ParseCondition(SqliteCommand command, ICondition qi, bool ForceCaseInsensitive)
    {
        StringBuilder sbQuery = new StringBuilder();

        iMetaDataField mdf = qi.MetaDataField;
        string format, tmp;
        bool addValue = qi.ConditionNeedsAdditionalValue(qi.ConditionType);
        if ((addValue) && (qi.Value is ConditionValueFieldReference))
        {
            sbQuery.Append(Quote(mdf, true))
                    .Append(ConditionTypeToString(qi.ConditionType))
                    .Append(Quote(((ConditionValueFieldReference)qi.Value).Field, true));
        }
        else if ((addValue) && (qi.Value is ConditionValueExpression))
        {
            sbQuery.Append(Quote(mdf, true))
                    .Append(ConditionTypeToString(qi.ConditionType))
                    .Append("(")
                    .Append(((ConditionValueExpression)qi.Value).ValueExpression)
                    .Append(")");
        }
        else
        {
            if ((qi.ConditionType == ConditionType.IgnoreIfNull) || (qi.ConditionType == ConditionType.Ignore))
            {
                //specifically for sqlite NULL = 1 == NULL since boolean  
                //fields have 1 or null and not 1 or 0
                sbQuery.Append("(").Append(Quote(mdf, true))
                       .Append(" = 1 || NULL)")
                       .Append(ConditionTypeToString(qi.ConditionType));
            }
            else
            {
                // FieldFormat is a composite format that receives the unquoted parent.name text,
                // e.g. LOWER({0}) gives LOWER(orders.email).
                if ((qi is Condition) && ((format = ((Condition)qi).FieldFormat) != null))
                {
                    sbQuery.Append(string.Format(format, string.Format("{0}.{1}", mdf.Parent.Name, mdf.Name)))
                            .Append(ConditionTypeToString(qi.ConditionType));
                }
                else if (mdf is MetaDataFieldWithAggregation)
                {
                    // Aggregated fields use ConditionFieldAggregation, which quotes the strong
                    // name inside the function.
                    sbQuery.Append(ConditionFieldAggregation(mdf))
                            .Append(ConditionTypeToString(qi.ConditionType));
                }
                else
                {
                    sbQuery.Append(Quote(mdf, true))
                            .Append(ConditionTypeToString(qi.ConditionType));
                }
            }

            if (addValue)
            {
                // IN and NOT IN produce a parenthesized list with one parameter per element.
                if ((qi.ConditionType == ConditionType.InArray) || (qi.ConditionType == ConditionType.NotInArray))
                {
                    sbQuery.Append("(");
                    int count = 0;
                    // Strings are excluded here even though they are enumerable, so a string is
                    // split on commas below instead of being treated as a sequence of characters.
                    if ((!(qi.Value is string)) && qi.Value is System.Collections.IEnumerable qiValue)
                    {
                        bool isempty = true;

                        foreach (var val in qiValue)
                        {
                            if (count++ > 0)
                            {
                                sbQuery.Append(",");
                            }

                            // Each element goes through a FieldValue for mdf and SetValueAsType
                            // before binding, so it is bound with the field's FieldType.
                            FieldValue fv = new FieldValue(mdf);
                            fv.SetValueAsType(val);

                            tmp = AddParameter(command, mdf, fv);

                            sbQuery.Append(tmp);

                            isempty = false;
                        }

                        // An empty sequence gives IN (null), which keeps the SQL well formed.
                        if (isempty)
                        {
                            sbQuery.Append("null");
                        }
                    }
                    else
                    {
                        // Example: "1,2,3" becomes three parameters, ($par0,$par1,$par2), each set
                        // through a FieldValue as above.
                        string[] Params = qi.Value.ToString().BreakIntoSegments(',').ToArray();
                        foreach (string p in Params)
                        {
                            if (count++ > 0)
                            {
                                sbQuery.Append(",");
                            }

                            FieldValue fv = new FieldValue(mdf);
                            fv.SetValueAsType(p);

                            tmp = AddParameter(command, mdf, fv);

                            sbQuery.Append(tmp);
                        }
                    }

                    sbQuery.Append(")");
                }
                else
                {
                    tmp = AddParameter(command, mdf, qi.Value);
                    // ValueFormat wraps the parameter name, not the value, e.g. LOWER({0}) gives
                    // LOWER($par0).
                    if ((qi is Condition) && ((format = ((Condition)qi).ValueFormat) != null))
                    {
                        sbQuery.Append(string.Format(format, tmp));
                    }
                    else
                    {
                        sbQuery.Append(tmp);
                    }
                }

                // Every condition that takes a value ends with collate nocase, so comparisons on
                // text columns ignore case; conditions such as IS NULL get no suffix.
                sbQuery.Append(" collate nocase");
            }
        }

        return sbQuery.ToString();
    }

    /// <summary>
    /// Callers must pass a MetaDataFieldWithAggregation, because the cast throws otherwise. Unlike
    /// AppendAggregatorExpression, the field here is quoted with Quote(field, true); a Sum that
    /// carries a Condition throws NotImplementedException.
    /// </summary>
    protected virtual string ConditionFieldAggregation(iMetaDataField field)
    {
        MetaDataFieldWithAggregation agg = (MetaDataFieldWithAggregation)field;

        switch (agg.Aggregation)
        {
            case FieldAggregation.GroupConcat:
                return string.Format("GROUP_CONCAT(distinct {0})", Quote(field, true), GroupConcatSeparator);

            case FieldAggregation.DistinctCount:
                return string.Format("COUNT(DISTINCT({0}))", Quote(field, true));

            case FieldAggregation.Distinct:
                return string.Format("DISTINCT({0})", Quote(field, true));

            case FieldAggregation.Year:
                return string.Format("YEAR({0})", Quote(field, true));

            case FieldAggregation.Count:
                return string.Format("COUNT({0})", Quote(field, true));

            case FieldAggregation.Sum:
                if (agg.Condition != null)
                {
                    throw new System.NotImplementedException();
                }
                return string.Format("SUM({0})", Quote(field, true));

            case FieldAggregation.Max:
                return string.Format("MAX({0})", Quote(field, true));

            case FieldAggregation.Min:
                return string.Format("MIN({0})", Quote(field, true));

            default:
                throw new System.NotImplementedException();
        }
    }

    /// <summary>
    /// Compares two fields by their raw StrongName text with no quoting and no parameters, e.g.
    /// orders.customer_id=customers.id.
    /// </summary>
    protected virtual string ParseConditionFieldEqual(SqliteCommand command, ConditionFieldEqual cfe)
    {
        StringBuilder result = new StringBuilder();

        result.Append(cfe.MetaDataField.StrongName).Append(ConditionTypeToString(cfe.ConditionType)).Append(cfe.MetaDataFieldEqual.StrongName);

        return result.ToString();
    }

    protected virtual string ParseMatchCondition(SqliteCommand command, ConditionMatch condition)
    {
        return ParseMatchCondition(command, condition, false);
    }

    /// <summary>
    /// Always throws; match conditions cannot be rendered by this class.
    /// </summary>
    protected virtual string ParseMatchCondition(SqliteCommand command, ConditionMatch condition, bool DisableModeOutput)
    {
        throw new System.Exception("Match condition not supported");
    }

    /// <summary>
    /// Field is concatenated as text, so it is written exactly as its string form. A value
    /// expression with no Field is written on its own; a value expression with a Field becomes
    /// Field op (expression); otherwise the value is bound as a parameter, e.g. price, GreaterThan,
    /// 10 gives price&gt;$par0. No collate nocase is added in this path.
    /// </summary>
    protected virtual string ParseConditionExpression(SqliteCommand command, ConditionExpression ConExpr)
    {
        StringBuilder Query = new StringBuilder();

        if ((ConExpr.Value is ConditionValueExpression) && (ConExpr.Field == null))
        {
            Query.Append(((ConditionValueExpression)ConExpr.Value).ValueExpression);
        }
        else if ((ConExpr.Value is ConditionValueExpression) && ConExpr.ConditionNeedsAdditionalValue(ConExpr.ConditionType))
        {
            Query.Append(ConExpr.Field + ConditionTypeToString(ConExpr.ConditionType) + "(" + ((ConditionValueExpression)ConExpr.Value).ValueExpression + ")");
        }
        else
        {
            Query.Append(ConExpr.Field + ConditionTypeToString(ConExpr.ConditionType));

            if (ConExpr.ConditionNeedsAdditionalValue(ConExpr.ConditionType))
            {
                // Binds the value with its runtime type, so a null Value cannot reach this call.
                string param = AddParameter(command, ConExpr.Value.GetType(), ConExpr.Value);
                Query.Append(param);
            }
        }

        return Query.ToString();
    }

    /// <summary>
    /// Removes every dot from the strong name, e.g. orders.total becomes orderstotal.
    /// </summary>
    protected virtual string GetStrongAlias(iMetaDataField mdf)
    {
        return mdf.StrongName.Replace(".", "");
    }

    /// <summary>
    /// Concatenates the fragments of all items with no separator between them; item types are
    /// matched exactly, and an unrecognized item contributes nothing. Example: IfNull(field, 0)
    /// followed by AddValue(1) gives IFNULL([field], $par0) + $par1.
    /// </summary>
    protected virtual string RenderSqlExpression(SqliteCommand command, SqlExpression expressions)
    {
        StringBuilder sb = new StringBuilder();

        foreach (ISqlExpressionValue expression in expressions.Items)
        {
            var type = expression.GetType();
            if (type == typeof(SqlExpression.SqlExpressionIfNull))
            {
                sb.Append(IfNull(command, expression.Values));
            }
            else if (type == typeof(SqlExpression.SqlExpressionConcat))
            {
                sb.Append(Concat(command, expression.Values));
            }
            else if (type == typeof(SqlExpression.SqlExpressionAddValue))
            {
                sb.Append(AddValue(command, expression.Values));
            }
            else if (type == typeof(SqlExpression.SqlExpressionNow))
            {
                sb.Append(Now(command));
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Only the first value is used, prefixed with " + " so it can follow a preceding fragment.
    /// </summary>
    protected virtual string AddValue(SqliteCommand command, params object[] values)
    {
        if (values.IsEmpty())
        {
            throw new System.Exception("ADDVALUE requires a parameter");
        }

        return " + " + ExpressionValueAsParameter(command, values.First());
    }

    /// <summary>
    /// Constant text; no parameter is added.
    /// </summary>
    protected virtual string Now(SqliteCommand command)
    {
        return "NOW()";
    }

    /// <summary>
    /// Throws when called with no values; otherwise each value becomes a literal NULL, a quoted
    /// field or a parameter, and the list is wrapped in IFNULL().
    /// </summary>
    protected virtual string IfNull(SqliteCommand command, params object[] values)
    {
        if (values.IsEmpty())
        {
            throw new System.Exception("IFNULL requires parameters");
        }

        return "IFNULL(" + CommaSeperatedValues(command, values).ToString() + ")";
    }

    /// <summary>
    /// Same argument handling as IfNull, wrapped in CONCAT(); an empty argument list throws.
    /// </summary>
    protected virtual string Concat(SqliteCommand command, params object[] values)
    {
        if (values.IsEmpty())
        {
            throw new Exception("CONCAT requires parameters");
        }

        return "CONCAT(" + CommaSeperatedValues(command, values).ToString() + ")";
    }

    /// <summary>
    /// Renders each value through ExpressionValueAsParameter and separates them with ", ", so
    /// parameters are added in argument order.
    /// </summary>
    protected virtual string CommaSeperatedValues(SqliteCommand command, params object[] values)
    {
        var value = new StringBuilder();

        foreach (object v in values)
        {
            if (value.Length > 0)
            {
                value.Append(", ");
            }

            value.Append(ExpressionValueAsParameter(command, v));
        }

        return value.ToString();
    }

    /// <summary>
    /// Null and DBNull become the literal NULL with no parameter. Field operands use the
    /// unqualified square-bracket form, e.g. [total]. Any other object is bound as
    /// invariant-culture text, and values with their own type code are bound with that type.
    /// </summary>
    protected virtual string ExpressionValueAsParameter(SqliteCommand command, object value)
    {
        if ((value == null) || (value == DBNull.Value))
        {
            return "NULL";
        }

        var t = value.GetType().NormalizeFieldType();
        switch (System.Type.GetTypeCode(t))
        {
            case TypeCode.Object:
                // Entity fields are written as their underlying metadata field's name, not bound
                // as a value.
                if (t.HasInterface(typeof(iEntityField)))
                {
                    return Quote(((iEntityField)value).Field);
                }
                if (t.HasInterface(typeof(iMetaDataField)))
                {
                    return Quote((iMetaDataField)value);
                }

                // Formatting with the invariant culture keeps number and date text independent of
                // the current culture.
                return AddParameter(command, string.Format(CultureInfo.InvariantCulture, "{0}", value));
            case TypeCode.Empty:
            case TypeCode.Char:
            case TypeCode.String:
                // Strings and chars are bound as text; the parameter needs no quotes or escapes.
                return AddParameter(command, string.Format(CultureInfo.InvariantCulture, "{0}", value));
            default:
                return AddParameter(command, value);
        }
    }
}
