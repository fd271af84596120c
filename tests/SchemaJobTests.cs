/*
 * Checks the schema side of the SQLite provider: connection tests, creating and dropping tables,
 * and reading a table's schema back to compare with metadata. It also covers adding and dropping
 * columns, indexes, the table-modified time and the DisableSchemaUpdates switch. The last parts
 * are field-name checks and the type normalizing that maps CLR types onto SQLite's storage. Most
 * outcomes are read from OK and Error; refusals of schema updates, field names and types throw ORM
 * exceptions instead.
 */
using QuaraNo.Orm.Exceptions;

namespace QuaraNo.Orm.Sqlite.Tests;

public class SchemaJobTests : SqliteTestBase
{
	[Fact]
	public void TestConnection_ReportsAnOpenAndAFailedDatabase()
	{
		Assert.True(Provider.TestConnection().OK);

		// A database file under a folder that doesn't exist can't be opened. TestConnection
		// reports a fixed message and keeps the exception in Ex instead of throwing.
		var missing = new SqliteProvider();
		missing.Settings.ConnectionString = $"Data Source={Path.Combine(DbFile, "missing", "x.db")}";
		var result = missing.TestConnection();
		Assert.False(result.OK);
		Assert.Equal("Test connection failed", result.Error);
		Assert.NotNull(result.Ex);
	}

	[Fact]
	public void CreateTableFromMetaData_CreatesTheTableAndDropTableRemovesIt()
	{
		CreatePeople();
		Assert.Contains("person", Provider.GetTableNames(Connection));

		// DropTable removes the table, so GetTableNames no longer lists it.
		Assert.True(Provider.DropTable(Connection, Person.Table).OK);
		Assert.DoesNotContain("person", Provider.GetTableNames(Connection));
	}

	[Fact]
	public void CreateTableFromMetaData_RefusesATableWithoutFields()
	{
		// A table with no fields fails in the result without throwing.
		var result = Provider.CreateTableFromMetaData(Connection, new MetaDataTable("empty"), false);
		Assert.False(result.OK);
		Assert.Equal("No fields available to create a table", result.Error);
	}

	[Fact]
	public void GetSchema_ReadsColumnsThatCompareEqualToTheirMetadata()
	{
		CreatePeople();
		// The schema is read by name alone into a fresh MetaDataTable, and its columns come back
		// in creation order, each comparing equal to Person's field.
		var schema = Provider.GetSchema(Connection, new MetaDataTable("person"));

		Assert.Equal(Person.Table.Select(f => f.Name), schema.Select(f => f.Name));
		Assert.All(schema, field => Assert.True(Provider.CompareFields(Person.Table[field.Name], field), field.Name));
		// The id column reads back as both primary key and automatic.
		Assert.True(schema["id"].PrimaryKey && schema["id"].Automatically);
		// CompareFields notices a different length (10) or a different type.
		Assert.False(Provider.CompareFields(new MetaDataField("name", typeof(string)) { Length = 10 }, schema["name"]));
		Assert.False(Provider.CompareFields(new MetaDataField("age", typeof(string)), schema["age"]));
		// An unknown table gives null, not an empty schema.
		Assert.Null(Provider.GetSchema(Connection, new MetaDataTable("nothing")));
	}

	[Fact]
	public void FieldChanges_AddAndDropColumnsAndReportSqlitesRefusals()
	{
		var table = new MetaDataTable("note").Add(new MetaDataField("id", typeof(int)) { PrimaryKey = true });
		Provider.CreateTableFromMetaData(Connection, table, true);
		var memo = new MetaDataField("memo", typeof(string)) { Length = 20 };

		// MetaDataAddField alters the table and also adds the field to the metadata table.
		Assert.True(Provider.MetaDataAddField(Connection, table, memo).OK);
		Assert.True(table.Contains(memo));
		Assert.NotNull(Provider.GetSchema(Connection, new MetaDataTable("note"))["memo"]);

		// SQLite refuses both the rename and the column change; the error texts mention CHANGE and
		// MODIFY.
		var rename = Provider.MetaDataFieldRename(Connection, table, memo, "text");
		Assert.False(rename.OK);
		Assert.Contains("CHANGE", rename.Error);
		var alter = Provider.MetaDataAlterField(Connection, table, memo);
		Assert.False(alter.OK);
		Assert.Contains("MODIFY", alter.Error);

		// Dropping the column works, and the schema lookup of memo then gives null.
		Assert.True(Provider.MetaDataDropField(Connection, table, memo).OK);
		Assert.Null(Provider.GetSchema(Connection, new MetaDataTable("note"))["memo"]);
	}

	[Fact]
	public void IndexProvider_AddsAUniqueIndexAndDropsIt()
	{
		CreatePeople();
		var index = new MetaDataIndex("ix_name", eMetaDataIndexType.Unique, Person.Name);

		// The unique index on name makes a second 'ann' fail, and after the drop the same insert
		// succeeds.
		Assert.True(Provider.IndexProvider.Add(Connection, Person.Table, index).OK);
		Assert.False(Provider.ExecuteQuery(Connection, "insert into person (name, active, kind) values ('ann', 0, 1)").OK);

		Assert.True(Provider.IndexProvider.Drop(Connection, Person.Table, index).OK);
		Assert.True(Provider.ExecuteQuery(Connection, "insert into person (name, active, kind) values ('ann', 0, 1)").OK);
		// An index named PRIMARY is refused in the result.
		Assert.False(Provider.IndexProvider.Add(Connection, Person.Table, new MetaDataIndex("PRIMARY", eMetaDataIndexType.Index, Person.Id)).OK);

		// The WAL file goes when the last connection to the database is closed.
		Connection.Dispose();
		// With the test's connection disposed, the indexer still adds the index and no -wal file
		// is left behind.
		Assert.True(new SqliteTableIndexer(Provider).Add(Person.Table, new MetaDataIndex("ix_age", eMetaDataIndexType.Index, Person.Age)).OK);
		Assert.False(File.Exists(DbFile + "-wal"));
	}

	[Fact]
	public void TableModifiedDateTime_ReadsTheLatestValueOfTheLastModColumn()
	{
		var table = new MetaDataTable("stamp").Add(new MetaDataField("id", typeof(int)) { PrimaryKey = true }).Add("modified", typeof(DateTime));
		Provider.CreateTableFromMetaData(Connection, table, true);
		// TableModifiedDateTime uses this index, named through NormalizeIndexName, to read the
		// latest modified value: 2030-01-02 03:04:05 beats the day before.
		table.Indexes.Add(new MetaDataIndex(SqliteTableIndexer.NormalizeIndexName(table, "ix_lastmod"), eMetaDataIndexType.Index, table["modified"]));
		var latest = new DateTime(2030, 1, 2, 3, 4, 5);
		Provider.ExecuteQuery(Connection, "insert into stamp values (1, $a), (2, $b)", new() { { "$a", latest }, { "$b", latest.AddDays(-1) } });

		Assert.Equal(latest, Provider.TableModifiedDateTime(Connection, table));

		// Once the rows are gone it returns the table's LastUpdateTime instead.
		table.SetLastUpdateTime();
		Provider.ExecuteQuery(Connection, "delete from stamp");
		Assert.Equal(table.LastUpdateTime, Provider.TableModifiedDateTime(Connection, table));
	}

	[Fact]
	public void SchemaChanges_AreRefusedWhenSchemaUpdatesAreDisabled()
	{
		CreatePeople();
		var field = new MetaDataField("extra", typeof(int));
		var index = new MetaDataIndex("ix_age", eMetaDataIndexType.Index, Person.Age);
		// Once this is set, each schema change throws before the database is touched, so person
		// still exists afterwards.
		Provider.DisableSchemaUpdates = true;

		Assert.Throws<OrmNotAllowedToUpdateSchemaException>(() => Provider.CreateTableFromMetaData(Connection, Person.Table, true));
		Assert.Throws<OrmNotAllowedToUpdateSchemaException>(() => Provider.DropTable(Connection, Person.Table));
		Assert.Throws<OrmNotAllowedToUpdateSchemaException>(() => Provider.MetaDataAddField(Connection, Person.Table, field));
		Assert.Throws<OrmNotAllowedToUpdateSchemaException>(() => Provider.MetaDataFieldRename(Connection, Person.Table, Person.Age, "years"));
		Assert.Throws<OrmNotAllowedToUpdateSchemaException>(() => Provider.MetaDataDropField(Connection, Person.Table, Person.Age));
		Assert.Throws<OrmNotAllowedToUpdateSchemaException>(() => Provider.IndexProvider.Add(Connection, Person.Table, index));
		Assert.Contains("person", Provider.GetTableNames(Connection));
	}

	[Fact]
	public void FieldNames_ThatAreNotIdentifiersAreRefused()
	{
		CreatePeople();

		// Names with a space, a leading digit or a semicolon are refused for add, rename and alter
		// alike.
		Assert.Throws<OrmFieldNameNotAllowedException>(() => Provider.MetaDataAddField(Connection, Person.Table, new MetaDataField("two words", typeof(int))));
		Assert.Throws<OrmFieldNameNotAllowedException>(() => Provider.MetaDataFieldRename(Connection, Person.Table, Person.Age, "1st"));
		Assert.Throws<OrmFieldNameNotAllowedException>(() => Provider.MetaDataAlterField(Connection, Person.Table, new MetaDataField("a;b", typeof(int))));
	}

	[Fact]
	public void TypeHelpers_NormalizeAndAcceptTypesAsSqliteStoresThem()
	{
		// NormalizeFieldType strips Nullable from int and widens float to double; a nullable enum
		// stays as it is, and object throws.
		Assert.Equal(typeof(int), Provider.NormalizeFieldType(typeof(int?)));
		Assert.Equal(typeof(double), Provider.NormalizeFieldType(typeof(float)));
		Assert.Equal(typeof(Kind?), Provider.NormalizeFieldType(typeof(Kind?)));
		Assert.Throws<InvalidFieldTypeException>(() => Provider.NormalizeFieldType(typeof(object)));

		// A bool is accepted for a long column and rejected for a string column; a string for a
		// string field gives null.
		Assert.True(Provider.AcceptTypeForField(new MetaDataField("flag", typeof(long)), typeof(bool)));
		Assert.False(Provider.AcceptTypeForField(Person.Name, typeof(bool)));
		Assert.Null(Provider.AcceptTypeForField(Person.Name, typeof(string)));

		// For comparison, DateTime counts as long (the 20240131235959 form), an enum as int, a
		// Guid as string and decimal as double.
		Assert.Equal(typeof(long), Provider.NormalizeFieldTypeForCompare(Person.Born));
		Assert.Equal(typeof(int), Provider.NormalizeFieldTypeForCompare(Person.Kind));
		Assert.Equal(typeof(string), Provider.NormalizeFieldTypeForCompare(Person.Tag));
		Assert.Equal(typeof(double), Provider.NormalizeFieldTypeForCompare(new MetaDataField("price", typeof(decimal))));
	}
}
