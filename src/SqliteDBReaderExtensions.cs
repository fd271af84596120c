/*
 * Converts raw values read from a SQLite data reader into the shape the field metadata asks for.
 * Integers in the yyyyMMddHHmmss digit pattern become dates, DateTime values are relabelled as
 * local, and Guid fields are parsed from their text. ToDictionary applies FixValue to each mapped
 * column and keys the result by field instead of by column name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using System.Transactions;
using SqliteParameterCollection = Microsoft.Data.Sqlite.SqliteParameterCollection;

namespace QuaraNo.Orm.Sqlite;
public static class SqliteDBReaderExtensions {

	public static Dictionary<iMetaDataField, object?> ToDictionary(this SqliteDataReader reader, Dictionary<string, iMetaDataField> fieldMapping) {
		var dict = new Dictionary<iMetaDataField, object?>();
		foreach (var fld in fieldMapping) {
			// A field mapped under two column names keeps the value of the first pair enumerated;
			// later pairs are skipped, so Add never throws on a duplicate key.
			if (!dict.ContainsKey(fld.Value))
				dict.Add(fld.Value, reader.GetFixedValue(fld.Key, fld.Value.FieldType));
		}
		return dict;
	}
	public static object? GetFixedValue(this SqliteDataReader reader, string key, Type fieldType) {
		var value = reader[key];
		return FixValue(fieldType, value);
	}

	public static object? GetFixedValue(this SqliteDataReader reader, int index, Type fieldType)
	{
		var value = reader[index];
		return FixValue(fieldType, value);
	}

	public static object? FixValue(Type fieldType, object? value)
	{
		// Null and DBNull pass through unchanged, as does any value whose target type code is
		// neither DateTime nor Object.
		if (value != null && value != DBNull.Value) {
			var nullableType = fieldType.NormalizeFieldType();
			switch (Type.GetTypeCode(nullableType)) {
				case TypeCode.DateTime: {
						var parsedDate = DateTime.MinValue;
						var fromType = value.GetType().NormalizeFieldType();
						switch (Type.GetTypeCode(fromType)) {
							case TypeCode.Int64:
							case TypeCode.UInt64:
								// The integer's digits must read as year, month, day, hour, minute
								// and second in that order. A value that does not fit the pattern
								// yields null instead of an exception.
								if (!DateTime.TryParseExact(value.ToString(), "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out parsedDate))
									return null;
								value = parsedDate;
								break;
							case TypeCode.DateTime: {
									var date = (DateTime)value;
                                    switch (date.Kind) {
										case DateTimeKind.Utc:
										case DateTimeKind.Unspecified:
											// SpecifyKind relabels the kind without shifting the
											// clock time, so a value marked UTC keeps its digits
											// but is treated as local.
											value = DateTime.SpecifyKind(date, DateTimeKind.Local);
                                            break;
                                    }
                                }
                                break;
						}
						break;
                }
				case TypeCode.Object: {
						if (nullableType == typeof(Guid)) {
							// Guid.Parse throws FormatException on text that is not a valid Guid.
							value = Guid.Parse(value.ToString());
						}
						break;
					}
			}
		}
		return value;
	}
}
