/*
 * Runs the ORM end to end against an SQLite file named by the one command-line argument, and exits
 * with 1 when the argument count is wrong. It rebuilds the book table from Book's metadata and
 * inserts three books, then fetches Dune and changes its year. It lists the books before 1988,
 * then deletes one book and prints the count before and after. One connection from the provider
 * serves every call.
 */
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using QuaraNo.Orm.Sqlite;

if(args.Length != 1)
{
	Console.Error.WriteLine("usage: dotnet run --project example -- FILE");
	return 1;
}

var provider = new SqliteProvider();
provider.Settings.ConnectionString = $"Data Source={args[0]}";
using var connection = provider.Connection;

provider.CreateTableFromMetaData(connection, Book.Table, true);
foreach(var (title, year) in new[] { ("Dune", 1965), ("Neuromancer", 1984), ("Hyperion", 1989) })
{
	var book = new Book();
	book.Values[Book.Title].Value = title;
	book.Values[Book.Year].Value = year;
	// Id is left unset, so the insert leaves out the id column and writes the key SQLite generates
	// back into book.
	provider.Insert(connection, null, book);
}

var dune = provider.FetchEntity<Book>(connection, null, new Query().SetTable(Book.Table).AddCondition(new Condition(Book.Title, ConditionType.Equal, "Dune")));
// Only Year becomes dirty, so the update writes that one column, keyed on Id.
dune.Values[Book.Year].Value = 1966;
provider.Update(connection, null, dune);

// After the update this matches Neuromancer (1984) and Dune (1966), printed in that order.
var query = Query.Create(new QueryParameters
{
	Table = Book.Table,
	Conditions = [new Condition(Book.Year, ConditionType.LessThan, 1988)],
	OrderBy = [new OrderByCollection.StoreOrderBy(Book.Year, OrderByDirection.Desc)]
});
foreach(var book in provider.FetchCollection<Book>(connection, null, query))
{
	Console.WriteLine($"{book.Values[Book.Id]}: {book.Values[Book.Title]} ({book.Values[Book.Year]})");
}

// Prints 3 here and 2 after Hyperion is deleted.
Console.WriteLine($"count: {provider.GetCount(connection, null, new Query().SetTable(Book.Table))}");
provider.Delete(connection, null, new Query().SetTable(Book.Table).AddCondition(new Condition(Book.Title, ConditionType.Equal, "Hyperion")));
Console.WriteLine($"count: {provider.GetCount(connection, null, new Query().SetTable(Book.Table))}");
return 0;

public class Book : iEntity
{
	/// <summary>
	/// Insert reads this automatic primary key back into the entity.
	/// </summary>
	public static readonly iMetaDataField Id = new MetaDataField("id", typeof(int)) { PrimaryKey = true, Automatically = true, NotNull = true };
	public static readonly iMetaDataField Title = new MetaDataField("title", typeof(string)) { Length = 100 };
	public static readonly iMetaDataField Year = new MetaDataField("year", typeof(int));
	public static readonly iMetaDataTable Table = new MetaDataTable("book").Add(Id).Add(Title).Add(Year);

	public iMetaDataTable MetaDataTable => Table;

	/// <summary>
	/// Built from Table, so every field has a value entry from the start.
	/// </summary>
	public FieldValueCollection Values { get; } = new(Table);

	public void ResetDirty()
	{
		Values.ResetDirty();
	}
}
