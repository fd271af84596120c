/*
 * Gives each test a SQLite provider on its own temporary database file, with helpers to create and
 * fill the person table, insert rows and read names back. Dispose closes the shared connection
 * before deleting the files.
 */
using Microsoft.Data.Sqlite;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm.Sqlite.Tests;

/// <summary>
/// A provider on a new SQLite file of its own, removed after the test.
/// </summary>
public abstract class SqliteTestBase : IDisposable
{
	/// <summary>
	/// A new GUID per instance gives every test its own file.
	/// </summary>
	protected readonly string DbFile = Path.Combine(Path.GetTempPath(), $"quarano-{Guid.NewGuid():N}.db");

	protected readonly SqliteProvider Provider = new();

	protected readonly SqliteConnection Connection;

	protected SqliteTestBase()
	{
		// With pooling off, no pooled connection keeps the file open when Dispose deletes it.
		Provider.Settings.ConnectionString = $"Data Source={DbFile};Pooling=False";
		Connection = Provider.Connection;
	}

	/// <summary>
	/// The person table with ann (30, active), bob (40) and cid (25, active), ids 1 to 3.
	/// </summary>
	protected void CreatePeople()
	{
		Assert.True(Provider.CreateTableFromMetaData(Connection, Person.Table, true).OK);
		Insert("ann", 30, true);
		Insert("bob", 40, false);
		Insert("cid", 25, true);
	}

	protected Person Insert(string name, int age, bool active)
	{
		var person = new Person();
		person.Values[Person.Name].Value = name;
		person.Values[Person.Age].Value = age;
		person.Values[Person.Active].Value = active;
		Assert.True(Provider.Insert(Connection, null, person).OK);
		return person;
	}

	protected static Query PeopleQuery(params ICondition[] conditions)
	{
		return Query.Create(new QueryParameters { Table = Person.Table, Conditions = [.. conditions] });
	}

	protected List<string> Names(Query query)
	{
		// Names come back in the order the query returns rows, so its ordering and limits show in
		// the list.
		return Provider.FetchCollection<Person>(Connection, null, query).Select(p => (string)p.Values[Person.Name].Value).ToList();
	}

	public void Dispose()
	{
		Connection.Dispose();
		// SQLite may leave write-ahead log and shared-memory files beside the database;
		// File.Delete does not throw for any that were never created.
		foreach(var file in new[] { DbFile, DbFile + "-wal", DbFile + "-shm" })
		{
			File.Delete(file);
		}
	}
}

public enum Kind
{
	One = 1,
	Two = 2,
}

public class Person : iEntity
{
	public static readonly iMetaDataField Id = new MetaDataField("id", typeof(int)) { PrimaryKey = true, Automatically = true, NotNull = true };
	public static readonly iMetaDataField Name = new MetaDataField("name", typeof(string)) { Length = 40 };
	public static readonly iMetaDataField Age = new MetaDataField("age", typeof(int?));
	public static readonly iMetaDataField Active = new MetaDataField("active", typeof(bool));
	public static readonly iMetaDataField Born = new MetaDataField("born", typeof(DateTime?));
	public static readonly iMetaDataField Kind = new MetaDataField("kind", typeof(Kind));
	public static readonly iMetaDataField Tag = new MetaDataField("tag", typeof(Guid?));
	/// <summary>
	/// Static initializers run in textual order, so the table must be built after the fields it
	/// adds, or it would receive nulls.
	/// </summary>
	public static readonly iMetaDataTable Table = new MetaDataTable("person").Add(Id).Add(Name).Add(Age).Add(Active).Add(Born).Add(Kind).Add(Tag);

	public iMetaDataTable MetaDataTable => Table;

	/// <summary>
	/// Each entity gets its own value collection, laid out from the shared table.
	/// </summary>
	public FieldValueCollection Values { get; } = new(Table);

	public void ResetDirty()
	{
		Values.ResetDirty();
	}
}
