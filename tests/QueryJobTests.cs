/*
 * Checks the reading and bulk-writing paths of the SQLite provider against the three people the
 * constructor creates. It covers raw rows, entities, callbacks, projections, single-field lists
 * and counts. It also covers joins, grouping, updates and deletes by condition or by query, SQL
 * expressions as values, transactions and raw statements. Pets are created only where a test needs
 * them.
 */
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm.Sqlite.Tests;

public class QueryJobTests : SqliteTestBase
{
	/// <summary>
	/// The pet table: owner holds a person's id, and the joins match on it.
	/// </summary>
	private static readonly iMetaDataField PetOwner = new MetaDataField("owner", typeof(int));
	private static readonly iMetaDataField PetName = new MetaDataField("pname", typeof(string)) { Length = 20 };
	private static readonly iMetaDataTable Pets = new MetaDataTable("pet").Add(PetOwner).Add(PetName);

	public QueryJobTests()
	{
		CreatePeople();
	}

	/// <summary>
	/// ann has kit and rex, cid has tom.
	/// </summary>
	private void CreatePets()
	{
		Provider.CreateTableFromMetaData(Connection, Pets, true);
		// The result is checked, so a failed insert stops the test here rather than in a later
		// assert.
		Assert.True(Provider.ExecuteQuery(Connection, "insert into pet values (1, 'kit'), (1, 'rex'), (3, 'tom')").OK);
	}

	private List<string> JoinedRows(IQueryJoin join)
	{
		// Selects only the person's name and the pet's name across the given join.
		var query = Query.Create(new QueryParameters { Table = Person.Table, Fields = [Person.Name, PetName], Joins = [join] });
		// Rows are formatted and sorted, so order from SQLite doesn't matter and a person with no
		// pet shows as "bob:".
		return Provider.FetchData(Connection, query).Select(r => $"{r[Person.Name]}:{r[PetName]}").Order().ToList();
	}

	[Fact]
	public void FetchData_ReadsRowsByTheTablesFields()
	{
		// FetchData keeps SQLite's raw values, so age comes back as the long 30L rather than an
		// int.
		var rows = Provider.FetchData(Connection, PeopleQuery(new Condition(Person.Active, ConditionType.Equal, true)));

		Assert.Equal(["ann", "cid"], rows.Select(r => r[Person.Name]));
		Assert.Equal(30L, rows[0][Person.Age]);
	}

	[Fact]
	public void FetchEntity_ReadsTheFirstMatchOrNull()
	{
		// FetchEntity returns the first match, and with no match it returns null instead of
		// throwing.
		var bob = Provider.FetchEntity<Person>(Connection, null, PeopleQuery(new Condition(Person.Age, ConditionType.GreaterThan, 35)));

		Assert.Equal("bob", bob.Values[Person.Name].Value);
		Assert.Null(Provider.FetchEntity<Person>(Connection, null, PeopleQuery(new Condition(Person.Age, ConditionType.GreaterThan, 99))));
	}

	[Fact]
	public void FetchCollection_ReadsEveryMatchAsAnEntity()
	{
		// Age ≤ 30 matches ann (1) and cid (3), and the fetched entities start clean.
		var people = Provider.FetchCollection<Person>(Connection, null, PeopleQuery(new Condition(Person.Age, ConditionType.LessThanEqualTo, 30)));

		Assert.Equal([1, 3], people.Select(p => p.Values[Person.Id].Value));
		Assert.All(people, p => Assert.False(p.Values.IsDirty));
	}

	[Fact]
	public void FetchWithCallback_PassesEachRowConvertedToTheFieldTypes()
	{
		var rows = new List<string>();
		// The callback gets a zero-based index and a row converted to the field types, so active
		// reads True or False and kind reads 0.
		Provider.FetchWithCallback(Connection, null, PeopleQuery(), (index, row) => rows.Add($"{index}:{row[Person.Name]}:{row[Person.Active]}:{row[Person.Kind]}"));

		Assert.Equal(["0:ann:True:0", "1:bob:False:0", "2:cid:True:0"], rows);
	}

	[Fact]
	public void FetchWithCallback_ReadsNullAsNullOnlyWithNullableTypes()
	{
		// With active nulled, the first read gives false; once ReadNullableTypes is on, the same
		// row gives null.
		Provider.ExecuteQuery(Connection, "update person set active = null");
		var values = new List<object>();
		FetchDelegate collect = (index, row) => values.Add(row[Person.Active]);

		Provider.FetchWithCallback(Connection, null, PeopleQuery(new Condition(Person.Id, ConditionType.Equal, 1)), collect);
		Provider.Settings.ReadNullableTypes = true;
		Provider.FetchWithCallback(Connection, null, PeopleQuery(new Condition(Person.Id, ConditionType.Equal, 1)), collect);

		Assert.Equal([false, null], values);
	}

	[Fact]
	public void FetchProjection_MapsRowsOntoObjectsByName()
	{
		// Columns map onto PersonView's properties by name, and the table's other columns cause no
		// error.
		var people = Provider.FetchProjection(Connection, null, new EntityProjectorMapping<PersonView>(), PeopleQuery(new Condition(Person.Name, ConditionType.Equal, "cid")));

		var cid = Assert.Single(people);
		Assert.Equal(("cid", 25, true), (cid.Name, cid.Age, cid.Active));
	}

	[Fact]
	public void FetchListSingleField_ReadsOneFieldOfEachRow()
	{
		// Values come in row order, converted to int.
		Assert.Equal([30, 40, 25], Provider.FetchListSingleField<int>(Connection, null, Person.Age, PeopleQuery()));
	}

	[Fact]
	public void GetCount_CountsTheMatchingRows()
	{
		Assert.Equal(2, Provider.GetCount(Connection, null, PeopleQuery(new Condition(Person.Active, ConditionType.Equal, true))));
		Assert.Equal(0, Provider.GetCount(Connection, null, PeopleQuery(new Condition(Person.Name, ConditionType.Equal, "none"))));

		// GetCount still counts all 3 rows for a query with a field list and ORDER BY, while
		// FetchData of the same query keeps the descending order.
		var query = Query.Create(new QueryParameters { Table = Person.Table, Fields = [Person.Name], OrderBy = [new OrderByCollection.StoreOrderBy(Person.Name, OrderByDirection.Desc)] });
		Assert.Equal(3, Provider.GetCount(Connection, null, query));
		Assert.Equal(["cid", "bob", "ann"], Provider.FetchData(Connection, query).Select(r => r[Person.Name]));
	}

	[Fact]
	public void Joins_OnFieldsConditionsAndSubqueries()
	{
		CreatePets();

		// A Join on two fields works with either field first, and the inner join drops bob, who
		// has no pet.
		Assert.Equal(["ann:kit", "ann:rex", "cid:tom"], JoinedRows(new Join(JoinType.Inner, Person.Id, PetOwner)));
		Assert.Equal(["ann:kit", "ann:rex", "cid:tom"], JoinedRows(new Join(JoinType.Inner, PetOwner, Person.Id)));
		// A left join on a condition keeps bob with an empty pet name.
		Assert.Equal(["ann:kit", "ann:rex", "bob:", "cid:tom"], JoinedRows(new QueryConditionJoin(JoinType.Left, Pets,
			new Condition(PetOwner, ConditionType.Equal, new ConditionValueFieldReference(Person.Id)))));

		// Joins a subquery that picks tom's owner (3) on owner = person.id, so only cid remains.
		var tomsOwner = Query.Create(new QueryParameters { Table = Pets, Fields = [PetOwner], Conditions = [new Condition(PetName, ConditionType.Equal, "tom")] });
		var query = Query.Create(new QueryParameters { Table = Person.Table, Joins = [new QueryJoin(JoinType.Inner, tomsOwner, PetOwner, Person.Id)] });
		Assert.Equal(["cid"], Names(query));
	}

	[Fact]
	public void GroupByAndHaving_CountPerGroup()
	{
		CreatePets();
		// Counts pname per owner and keeps groups with more than 1 pet: owner 1 with 2 pets. The
		// count is read under PetName's name, and both values come back as long.
		var count = new MetaDataFieldWithAggregation(PetName, FieldAggregation.Count);
		var query = Query.Create(new QueryParameters
		{
			Table = Pets,
			Fields = [PetOwner, count],
			GroupBy = [new GroupBy.StoreGroupBy(PetOwner)],
			Having = [new Condition(count, ConditionType.GreaterThan, 1)]
		});

		var row = Assert.Single(Provider.FetchData(Connection, query));
		Assert.Equal((1L, 2L), ((long)row[PetOwner], (long)row[PetName]));
	}

	[Fact]
	public void UpdateAndDelete_RowsByConditionsAndByQuery()
	{
		// Updating by table and conditions sets age 50 on ann and cid, then updating by query sets
		// it on bob, so all three match age 50.
		var values = new FieldValueCollection(Person.Table);
		values[Person.Age].Value = 50;
		var active = new ConditionCollection(new Condition(Person.Active, ConditionType.Equal, true));

		Assert.Equal(2, Provider.Update(Connection, null, Person.Table, active, values).AffectedRows);
		Assert.Equal(1, Provider.Update(Connection, null, PeopleQuery(new Condition(Person.Name, ConditionType.Equal, "bob")), values).AffectedRows);
		Assert.Equal(3, Provider.GetCount(Connection, null, PeopleQuery(new Condition(Person.Age, ConditionType.Equal, 50))));

		// Deleting by conditions removes the two active people, and a query with no condition
		// removes the last one.
		Assert.Equal(2, Provider.Delete(Connection, null, Person.Table, active).AffectedRows);
		Assert.Equal(1, Provider.Delete(Connection, null, PeopleQuery()).AffectedRows);
		Assert.Equal(0, Provider.GetCount(Connection, null, PeopleQuery()));
	}

	[Fact]
	public void Update_BindsTheValuesOfSqlExpressionsAsGiven()
	{
		var tag = Guid.NewGuid();
		var values = new FieldValueCollection(Person.Table);
		// SqlExpression values become SQL: Concat appends 's to the current name, and IfNull keeps
		// the tag or falls back to the bound Guid.
		values[Person.Name].Value = new SqlExpression { Items = { new SqlExpression.SqlExpressionConcat(Person.Name, "'s") } };
		values[Person.Tag].Value = new SqlExpression { Items = { new SqlExpression.SqlExpressionIfNull(new EntityField(Person.Tag), tag) } };

		Assert.True(Provider.Update(Connection, null, PeopleQuery(new Condition(Person.Id, ConditionType.Equal, 2)), values).OK);
		var bob = Provider.FetchEntity<Person>(Connection, null, PeopleQuery(new Condition(Person.Id, ConditionType.Equal, 2)));
		Assert.Equal("bob's", bob.Values[Person.Name].Value);
		Assert.Equal(tag, bob.Values[Person.Tag].Value);
	}

	[Fact]
	public void Transactions_CommitKeepsAndRollbackDropsTheChanges()
	{
		// Rollback undoes the delete, so the count stays 3; commit keeps it, giving 2. Committing
		// with no open transaction throws a plain Exception with this message.
		Provider.TransactionStart(Connection);
		Provider.Delete(Connection, null, PeopleQuery(new Condition(Person.Id, ConditionType.Equal, 1)));
		Assert.True(Provider.TransactionRollback(Connection).OK);
		Assert.Equal(3, Provider.GetCount(Connection, null, PeopleQuery()));

		Provider.TransactionStart(Connection);
		Provider.Delete(Connection, null, PeopleQuery(new Condition(Person.Id, ConditionType.Equal, 1)));
		Assert.True(Provider.TransactionCommit(Connection).OK);
		Assert.Equal(2, Provider.GetCount(Connection, null, PeopleQuery()));

		var error = Assert.Throws<Exception>(() => Provider.TransactionCommit(Connection));
		Assert.Equal("No transaction available", error.Message);
	}

	[Fact]
	public void ExecuteQuery_BindsParametersAndReportsErrors()
	{
		// Parameters are bound by name, so the quote in it's needs no escaping.
		var result = Provider.ExecuteQuery(Connection, "update person set name = $name where id = $id", new() { { "$name", "it's" }, { "$id", 2 } });

		Assert.True(result.OK);
		Assert.Equal(["ann", "it's", "cid"], Names(PeopleQuery()));
		// A failure comes back in the result, with the SQL text and SQLite's message.
		var failed = Provider.ExecuteQuery(Connection, "update missing set x = 1");
		Assert.False(failed.OK);
		Assert.Equal("update missing set x = 1", failed.Sql);
		Assert.Contains("no such table", failed.Error);
	}

	/// <summary>
	/// Wraps a field as an iEntityField so SqlExpressionIfNull can refer to the column itself.
	/// </summary>
	private class EntityField(iMetaDataField metaData) : iEntityField
	{
		public iMetaDataField Field => metaData;
	}

	/// <summary>
	/// Target of the projection; its properties pick up the columns name, age and active regardless
	/// of case.
	/// </summary>
	private class PersonView
	{
		public string Name { get; set; }

		public int Age { get; set; }

		public bool Active { get; set; }
	}
}
