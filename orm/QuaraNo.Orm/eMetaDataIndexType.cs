/*
 * Kinds of index: primary key, unique, or plain index.
 */
namespace QuaraNo.Orm;

public enum eMetaDataIndexType
{
	PK,
	Unique,
	Index,
}
