/*
 * Checks how conditions turn into WHERE clauses on SQLite. Each test starts from the three people:
 * ann (30, active), bob (40, inactive) and cid (25, active), with ids 1 to 3 in that order. Names
 * returns the matching names in that order.
 */
using QuaraNo.Orm.Exceptions;

namespace QuaraNo.Orm.Sqlite.Tests;

public class ConditionTests : SqliteTestBase
{
	public ConditionTests()
	{
		CreatePeople();
	}

	[Fact]
	public void InArray_TakesAListCommaTextOrAnEmptyList()
	{
		// InArray takes an int array, comma-separated text or a list of strings, and the space in
		// "bob, cid" doesn't stop cid matching.
		Assert.Equal(["ann", "bob"], Names(PeopleQuery(new Condition(Person.Age, ConditionType.InArray, new[] { 30, 40 }))));
		Assert.Equal(["bob", "cid"], Names(PeopleQuery(new Condition(Person.Name, ConditionType.InArray, "bob, cid"))));
		Assert.Equal(["cid"], Names(PeopleQuery(new Condition(Person.Age, ConditionType.NotInArray, new List<string> { "30", "40" }))));
		// An empty list matches no row for both InArray and NotInArray, so NotInArray with nothing
		// doesn't return everyone.
		Assert.Empty(Names(PeopleQuery(new Condition(Person.Age, ConditionType.InArray, Array.Empty<int>()))));
		Assert.Empty(Names(PeopleQuery(new Condition(Person.Age, ConditionType.NotInArray, Array.Empty<int>()))));
	}

	[Fact]
	public void NestedCollections_AreJoinedByTheirWhere()
	{
		var youngAndActive = new ConditionCollection
		{
			new Condition(Person.Age, ConditionType.LessThan, 35),
			new Condition(Person.Active, ConditionType.Equal, true)
		};
		var orBob = new ConditionCollection(new Condition(Person.Name, ConditionType.Equal, "bob")) { Where = WhereCondition.Or };
		var notCid = new Condition(Person.Name, ConditionType.NotEqual, "cid");

		// Each collection joins by its own Where: (age<35 and active) or name=bob gives all three,
		// ann and cid from the first part and bob from the second.
		Assert.Equal(["ann", "bob", "cid"], Names(PeopleQuery(youngAndActive, orBob)));
		// Wrapped in one collection and combined with name<>cid, only ann and bob are left.
		Assert.Equal(["ann", "bob"], Names(PeopleQuery(new ConditionCollection { youngAndActive, orBob }, notCid)));
	}

	[Fact]
	public void Comparisons_IgnoreCaseAndTakeFieldsAndExpressions()
	{
		// Equal ignores case, so "ANN" finds ann, and Like does too, so %B% matches bob.
		Assert.Equal(["ann"], Names(PeopleQuery(new Condition(Person.Name, ConditionType.Equal, "ANN"))));
		Assert.Equal(["bob", "cid"], Names(PeopleQuery(new Condition(Person.Name, ConditionType.Like, "%B%"), new Condition(Person.Name, ConditionType.Like, "c%") { Where = WhereCondition.Or })));
		// ConditionValueFieldReference compares with another column of the row: each person's age
		// exceeds their id.
		Assert.Equal(["ann", "bob", "cid"], Names(PeopleQuery(new Condition(Person.Age, ConditionType.GreaterThan, new ConditionValueFieldReference(Person.Id)))));
		// ConditionValueExpression goes into the SQL as written; the maximum age is 40, so bob.
		Assert.Equal(["bob"], Names(PeopleQuery(new Condition(Person.Age, ConditionType.Equal, new ConditionValueExpression("select max(age) from person")))));
		// ConditionExpression takes raw column text instead of a field, and age<26 leaves only
		// cid.
		Assert.Equal(["cid"], Names(PeopleQuery(new ConditionExpression("age", ConditionType.LessThan, 26))));
		// FieldFormat and ValueFormat wrap the column and the bound value, with {0} standing for
		// each.
		Assert.Equal(["ann"], Names(PeopleQuery(new Condition(Person.Name, ConditionType.Equal, "ann") { FieldFormat = "upper({0})", ValueFormat = "upper({0})" })));
	}

	[Fact]
	public void NullTests_BindNoValue()
	{
		// bob's age is nulled directly so that IsNull has exactly one row to find.
		Provider.ExecuteQuery(Connection, "update person set age = null where name = 'bob'");
		// The value 1 given to IsNull and to Ignore is never bound, so these commands carry no
		// parameters.
		var isNull = PeopleQuery(new Condition(Person.Age, ConditionType.IsNull, 1));
		// Ignore adds no filter, so all three people come back.
		var ignore = PeopleQuery(new Condition(Person.Active, ConditionType.Ignore, 1));

		Assert.Empty(Provider.CreateSelectCommand(isNull).Parameters);
		Assert.Equal(["bob"], Names(isNull));
		Assert.Equal(["ann", "cid"], Names(PeopleQuery(new Condition(Person.Age, ConditionType.IsNotNull, null))));
		Assert.Empty(Provider.CreateSelectCommand(ignore).Parameters);
		Assert.Equal(["ann", "bob", "cid"], Names(ignore));
	}

	[Fact]
	public void ConditionTypes_ThatTheBuilderDoesNotKnowAreRefused()
	{
		// IsNullOrEmpty is refused with UnknownConditionTypeException and ConditionMatch with a
		// plain Exception, both while the command is built; Assert.Throws needs that exact type.
		Assert.Throws<UnknownConditionTypeException>(() => Provider.CreateSelectCommand(PeopleQuery(new Condition(Person.Name, ConditionType.IsNullOrEmpty, null))));
		Assert.Throws<Exception>(() => Provider.CreateSelectCommand(PeopleQuery(new ConditionMatch(Person.Name, "ann"))));
	}

	[Fact]
	public void RecursiveList_ListsAncestorsWhileTheExtraConditionHolds()
	{
		// Builds the chain 4→3→2→1 through parent, with kinds b, c, b and a.
		var id = new MetaDataField("id", typeof(int)) { PrimaryKey = true };
		var parent = new MetaDataField("parent", typeof(int?));
		var kind = new MetaDataField("kind", typeof(string)) { Length = 5 };
		var node = new MetaDataTable("node").Add(id).Add(parent).Add(kind);
		Provider.CreateTableFromMetaData(Connection, node, true);
		Provider.ExecuteQuery(Connection, "insert into node values (1, null, 'a'), (2, 1, 'b'), (3, 2, 'c'), (4, 3, 'b')");
		var bOrC = new ConditionCollection
		{
			new Condition(kind, ConditionType.Equal, "b"),
			new Condition(kind, ConditionType.Equal, "c") { Where = WhereCondition.Or }
		};

		// Walking up from 4 yields 4, 3, 2, 1 and ends at the root's null parent.
		Assert.Equal([4, 3, 2, 1], Provider.RecursiveList<int>(Connection, id, id, parent, id, 4));
		// With kind b or c required, the walk stops before node 1, whose kind is a.
		Assert.Equal([4, 3, 2], Provider.RecursiveList<int>(Connection, id, id, parent, id, 4, bOrC));
		// The shorter overload walks parent to id starting at 3 and reads the values as int?.
		Assert.Equal([3, 2, 1], Provider.RecursiveList<int?>(Connection, parent, id, 3));
	}
}
