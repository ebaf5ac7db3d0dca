/*
 * Each helper checks IsDBNull first and only then converts the raw value with Convert, so a column
 * of another type works as long as Convert can change it: a smallint 1 gives true from
 * GetBoolIfNotNull. A null column gives null, 0, DateTime.MinValue or false, so callers cannot
 * tell null from those values.
 */
using System;
using System.Data;

namespace Utility
{
    /// <summary>
    /// Reads a column converted to the wanted type, or that type's default when it is DBNull.
    /// </summary>
    public static class DataReaderHelper
    {
        public static string GetStrIfNotNull(int index, IDataReader reader)
        {
            return reader.IsDBNull(index) ? null : Convert.ToString(reader.GetValue(index));
        }

        public static int GetInt32IfNotNull(int index, IDataReader reader)
        {
            return reader.IsDBNull(index) ? 0 : Convert.ToInt32(reader.GetValue(index));
        }

        public static DateTime GetDateTimeIfNotNull(int index, IDataReader reader)
        {
            return reader.IsDBNull(index) ? DateTime.MinValue : Convert.ToDateTime(reader.GetValue(index));
        }

        public static bool GetBoolIfNotNull(int index, IDataReader reader)
        {
            return !reader.IsDBNull(index) && Convert.ToBoolean(reader.GetValue(index));
        }
    }
}
