namespace QuaraNo.Orm;

/// <summary>
/// Takes one fetched row; index counts the rows from 0.
/// </summary>
public delegate void FetchDelegate(int index, Dictionary<iMetaDataField, object> row);
