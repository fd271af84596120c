/*
 * Adds a parameter after converting the value into the form stored in SQLite. Booleans become 1 or
 * 0, DateTime values become the result of ToTimestamp on local time, and Guids become their string
 * form. Every other value, null and DBNull are passed as given.
 */
using System;
using Microsoft.Data.Sqlite;
using QuaraNo.Common;
using QuaraNo.Common.Extensions;

namespace QuaraNo.Orm.Sqlite;
public static class SqliteParameterCollectionExtension
{

    public static void AddParameterWithFixedValue(this SqliteParameterCollection parameters, string key, object? value)
    {
        
        if (value != null && value != DBNull.Value)
        {
            var fromType = value.GetType().NormalizeFieldType();
            switch (Type.GetTypeCode(fromType))
            {
                case TypeCode.Boolean:
                    value = ConvertValue.To<bool>(value) == true ? 1 : 0;
                    break;
                case TypeCode.DateTime:
                    {
                        var date = (DateTime)value;
                        switch (date.Kind)
                        {
                            case DateTimeKind.Local:
                            case DateTimeKind.Unspecified:
                                // Unspecified is taken as local without shifting the clock time,
                                // while UTC is converted to local first, so both cases reach
                                // ToTimestamp on the same local basis.
                                value = DateTime.SpecifyKind(date, DateTimeKind.Local).ToTimestamp();
                                break;
                            case DateTimeKind.Utc:
                                value = date.ToLocalTime().ToTimestamp();
                                break;
                            default:
                                value = date.ToTimestamp();
                                break;
                        }
                        break;
                    }
                case TypeCode.Object:
                    {
                        if (fromType == typeof(Guid))
                        {
                            value = value.ToString();
                        }
                        break;
                    }
            }
        }

        parameters.AddWithValue(key, value);
    }

}
