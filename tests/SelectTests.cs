/*
 * Checks how the SQLite provider builds and runs select queries over the three-person table that
 * the base class sets up. Each test compares the generated SQL text, reads rows back through the
 * provider, or expects a rejected query to throw when its command is built.
 */
using QuaraNo.Orm.Exceptions;

namespace QuaraNo.Orm.Sqlite.Tests;

public class SelectTests : SqliteTestBase
{
	private static Query Ordered(OrderByDirection direction, Limit limit)
	{
		return Query.Create(new QueryParameters
		{
			Table = Person.Table,
			OrderBy = [new OrderByCollection.StoreOrderBy(Person.Age, direction)],
			Limit = limit
		});
	}

	[Fact]
	public void OrderByAndLimit_SortAndSkipRows()
	{
		CreatePeople();

		Assert.Equal(["cid", "ann", "bob"], Names(Ordered(OrderByDirection.Asc, null)));
		// Limit takes an offset and then a count. Descending order runs bob 40, ann 30, cid 25, so
		// Limit(1, 5) skips bob and returns the two rows left.
		Assert.Equal(["bob", "ann"], Names(Ordered(OrderByDirection.Desc, new Limit(0, 2))));
		Assert.Equal(["ann", "cid"], Names(Ordered(OrderByDirection.Desc, new Limit(1, 5))));
		// A zero count is expected to drop the whole limit, offset included, since an offset of 3
		// would otherwise leave no rows.
		Assert.Equal(["bob", "ann", "cid"], Names(Ordered(OrderByDirection.Desc, new Limit(3, 0))));
	}

	[Fact]
	public void SelectedFields_GetUniqueAliasesUnlessTheQueryOptsOut()
	{
		CreatePeople();
		var fields = new MetaDataFieldCollection { Person.Id, Person.Name };
		var unique = Query.Create(new QueryParameters { Table = Person.Table, Fields = fields });
		var plain = Query.Create(new QueryParameters { Table = Person.Table, Fields = fields, QueryOptions = new QueryOptions { SQLDontUseUniqueAlias = true } });

		// Unique aliases are numbered by field position; with the option set, each column takes
		// its own field name as its alias.
		Assert.Equal("SELECT \"person\".\"id\" as _fld1, \"person\".\"name\" as _fld2 FROM \"person\"", Provider.CreateSelectCommand(unique).CommandText);
		Assert.Equal("SELECT \"person\".\"id\" as id, \"person\".\"name\" as name FROM \"person\"", Provider.CreateSelectCommand(plain).CommandText);
		Assert.Equal(["ann", "bob", "cid"], Provider.FetchData(Connection, plain).Select(r => r[Person.Name]));
	}

	[Fact]
	public void SpecialFields_AreReadUnderTheirNames()
	{
		CreatePeople();
		Provider.ExecuteQuery(Connection, "update person set age = null where name = 'bob'");
		var firstSet = new MetaDataCoalesceField("first_set", Person.Age, Person.Name);
		var twice = new MetaDataExpression("twice", "age * 2");
		var old = new MetaDataFieldConditionAlias("old", new Condition(Person.Age, ConditionType.GreaterThan, 28));
		var who = new MetaDataAliasField("who", Person.Name);
		var query = Query.Create(new QueryParameters { Table = Person.Table, Fields = [firstSet, twice, old, who] });

		var rows = Provider.FetchData(Connection, query).Select(r => $"{r[firstSet]} {r[twice]} {r[old]} {r[who]}");

		// For bob the coalesce falls back to the name, while twice and old are null and print as
		// empty text, hence the three spaces. Old gives 1 for ann (30 > 28) and 0 for cid.
		Assert.Equal(["30 60 1 ann", "bob   bob", "25 50 0 cid"], rows);
	}

	[Fact]
	public void Commands_RefuseWhatSqliteCannotBeGiven()
	{
		var elsewhere = new MetaDataTable("person") { Database = "other" }.Add("id", typeof(int));
		var withJoin = Query.Create(new QueryParameters { Table = Person.Table, Joins = [new Join(JoinType.Inner, Person.Id, Person.Age)] });
		var subquery = Query.Create(new QueryParameters { Table = Person.Table, Fields = [Person.Name] });
		var joinOnUnselected = Query.Create(new QueryParameters { Table = Person.Table, Joins = [new QueryJoin(JoinType.Inner, subquery, Person.Id, Person.Id)] });

		Assert.Equal("Table (alternate) database name not supported", Assert.Throws<Exception>(() => Provider.CreateSelectCommand(new Query().SetTable(elsewhere))).Message);
		Assert.Throws<DeleteDoesNotSupportJoinExpression>(() => new SqliteDeleteCommand(withJoin).BuildCommand());
		// The subquery selects only name, so a join on id cannot find that field in the subquery's
		// output.
		Assert.Equal("Subquery join field not found", Assert.Throws<OrmException>(() => Provider.CreateSelectCommand(joinOnUnselected)).Message);
	}
}
