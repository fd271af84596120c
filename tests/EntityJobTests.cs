/*
 * Checks how single entities are inserted, updated and read back through the SQLite provider. It
 * covers generated and caller-set keys and dirty tracking. Failures come back in the result rather
 * than being thrown. It also checks the stored form of dates, booleans, enums and guids. Most
 * tests create the person table first; Item is an entity over a table made at run time.
 */
namespace QuaraNo.Orm.Sqlite.Tests;

public class EntityJobTests : SqliteTestBase
{
	[Fact]
	public void Insert_ReadsBackTheAutomaticKeyAndLeavesTheValuesClean()
	{
		Provider.CreateTableFromMetaData(Connection, Person.Table, true);
		var first = new Person();
		first.Values[Person.Name].Value = "ann";

		// Id is automatic and unset, so the INSERT omits the id column and the key SQLite
		// generates is written back: 1 here, 2 for the next row.
		var result = Provider.Insert(Connection, null, first);
		var second = Insert("bob", 40, false);

		Assert.True(result.OK, result.Error);
		Assert.DoesNotContain("\"id\"", result.Sql);
		Assert.Equal(1, first.Values[Person.Id].Value);
		Assert.Equal(2, second.Values[Person.Id].Value);
		// A successful insert resets the dirty flags.
		Assert.False(first.Values.IsDirty);
	}

	[Fact]
	public void Insert_KeepsAKeyThatTheCallerSet()
	{
		Provider.CreateTableFromMetaData(Connection, Person.Table, true);
		var person = new Person();
		// A key the caller sets is written as given and not replaced.
		person.Values[Person.Id].Value = 10;
		person.Values[Person.Name].Value = "ann";

		Assert.True(Provider.Insert(Connection, null, person).OK);
		Assert.Equal(10, person.Values[Person.Id].Value);
		Assert.Equal(["ann"], Names(PeopleQuery(new Condition(Person.Id, ConditionType.Equal, 10))));
	}

	[Fact]
	public void Insert_GeneratesAKeyThatHasADefault()
	{
		// The key isn't automatic but has GetDefault, so Insert calls it to fill the Guid, and
		// that same value is stored.
		var key = new MetaDataField("id", typeof(Guid)) { PrimaryKey = true, GetDefault = () => Guid.NewGuid() };
		var table = new MetaDataTable("item").Add(key).Add(new MetaDataField("label", typeof(string)) { Length = 10 });
		Provider.CreateTableFromMetaData(Connection, table, true);
		var item = new Item(table);
		item.Values[table["label"]].Value = "x";

		Assert.True(Provider.Insert(Connection, null, item).OK);
		var id = Assert.IsType<Guid>(item.Values[key].Value);
		Assert.NotEqual(Guid.Empty, id);
		var stored = Provider.FetchData(Connection, new Query().SetTable(table).AddCondition(new Condition(key, ConditionType.Equal, id)));
		Assert.Equal(id, Assert.Single(stored)[key]);
	}

	[Fact]
	public void Insert_TakesValuesWithoutAnEntryForTheKey()
	{
		Provider.CreateTableFromMetaData(Connection, Person.Table, true);
		var person = new Person();
		// With no entry for the key, the insert still works and SQLite assigns id 1.
		person.Values.Remove(person.Values[Person.Id]);
		person.Values[Person.Name].Value = "ann";

		Assert.True(Provider.Insert(Connection, null, person).OK);
		Assert.Equal(["ann"], Names(PeopleQuery(new Condition(Person.Id, ConditionType.Equal, 1))));
	}

	[Fact]
	public void Insert_ReportsAFailureInItsResult()
	{
		// No table exists, so the insert fails without throwing: OK is false, Error holds SQLite's
		// message and Sql keeps the statement.
		var result = Provider.Insert(Connection, null, new Person());

		Assert.False(result.OK);
		Assert.Contains("no such table", result.Error);
		Assert.StartsWith("INSERT INTO \"person\"", result.Sql);
	}

	[Fact]
	public void Update_WritesOnlyTheChangedValueKeyedOnThePrimaryKey()
	{
		CreatePeople();
		// Only age changes, so SET holds just age, bound as $par0, and the primary key bound as
		// $par1 is matched with collate nocase.
		var bob = Provider.FetchEntity<Person>(Connection, null, PeopleQuery(new Condition(Person.Name, ConditionType.Equal, "bob")));
		bob.Values[Person.Age].Value = 41;

		var result = Provider.Update(Connection, null, bob);

		Assert.True(result.OK, result.Error);
		Assert.Equal("UPDATE \"person\" SET \"age\"=$par0 WHERE \"person\".\"id\"=$par1 collate nocase", result.Sql);
		Assert.Equal(1, result.AffectedRows);
		Assert.Equal(41, Provider.FetchListSingleField<int>(Connection, null, Person.Age, PeopleQuery(new Condition(Person.Id, ConditionType.Equal, 2))).Single());
	}

	[Fact]
	public void Update_WithNothingChangedWritesNothing()
	{
		CreatePeople();
		// A freshly fetched entity is clean, so Update runs no statement: Sql is null and no rows
		// are affected.
		var ann = Provider.FetchEntity<Person>(Connection, null, PeopleQuery(new Condition(Person.Id, ConditionType.Equal, 1)));

		var result = Provider.Update(Connection, null, ann);

		Assert.True(result.OK);
		Assert.Null(result.Sql);
		Assert.Equal(0, result.AffectedRows);

		// Assigning the key the value it already has still updates without error.
		ann.Values[Person.Id].Value = 1;
		Assert.True(Provider.Update(Connection, null, ann).OK);
		// An update by query with an empty value collection succeeds and touches no row.
		var all = Provider.Update(Connection, null, PeopleQuery(), new FieldValueCollection(Person.Table));
		Assert.True(all.OK, all.Error);
		Assert.Equal(0, all.AffectedRows);
	}

	[Fact]
	public void Values_SurviveInsertAndFetchEntity()
	{
		Provider.CreateTableFromMetaData(Connection, Person.Table, true);
		// Values set after the insert and written by Update come back with their CLR types:
		// DateTime, bool, Guid, the enum, and null for the int.
		var born = new DateTime(2001, 2, 3, 4, 5, 6);
		var tag = Guid.NewGuid();
		var person = Insert("ann", 30, true);
		person.Values[Person.Born].Value = born;
		person.Values[Person.Kind].Value = Kind.Two;
		person.Values[Person.Tag].Value = tag;
		person.Values[Person.Age].Value = null;
		Assert.True(Provider.Update(Connection, null, person).OK);

		var read = Provider.FetchEntity<Person>(Connection, null, PeopleQuery());

		Assert.Equal(born, read.Values[Person.Born].Value);
		Assert.Equal(true, read.Values[Person.Active].Value);
		Assert.Equal(tag, read.Values[Person.Tag].Value);
		Assert.Equal(Kind.Two, read.Values[Person.Kind].Value);
		Assert.Null(read.Values[Person.Age].Value);
		Assert.False(read.Values.IsDirty);
	}

	[Fact]
	public void Values_AreStoredInSqlitesForms()
	{
		Provider.CreateTableFromMetaData(Connection, Person.Table, true);
		var person = Insert("ann", 30, true);
		// Read raw, the date 2024-01-31 23:59:59 is the integer 20240131235959, true is 1,
		// Kind.Two is 2, the Guid is its text and age 30 is integer.
		person.Values[Person.Born].Value = new DateTime(2024, 1, 31, 23, 59, 59, DateTimeKind.Local);
		person.Values[Person.Kind].Value = Kind.Two;
		person.Values[Person.Tag].Value = Guid.Empty;
		Provider.Update(Connection, null, person);

		using var cmd = Connection.CreateCommand();
		cmd.CommandText = "select born, active, kind, tag, typeof(age) from person";
		using var reader = cmd.ExecuteReader();
		Assert.True(reader.Read());
		Assert.Equal(20240131235959L, reader.GetValue(0));
		Assert.Equal(1L, reader.GetValue(1));
		Assert.Equal(2L, reader.GetValue(2));
		Assert.Equal(Guid.Empty.ToString(), reader.GetValue(3));
		Assert.Equal("integer", reader.GetValue(4));
	}

	/// <summary>
	/// Minimal entity over any table, whose values start from that table's fields.
	/// </summary>
	private class Item(iMetaDataTable table) : Entities.iEntity
	{
		public iMetaDataTable MetaDataTable => table;

		public FieldValueCollection Values { get; } = new(table);

		public void ResetDirty()
		{
			Values.ResetDirty();
		}
	}
}
