using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The outcome of a procedure read through DataAccess.EndCallProcedure: whether the service
    /// succeeded, its message when it did not, and the rows it returned as one table.
    /// </summary>
    public class DataSet
    {
        #region Properties
        /// <summary>True when the service reported no error.</summary>
        public bool Success { get; }

        /// <summary>The service's error message; null on success.</summary>
        public string Message { get; }

        /// <summary>The returned tables: one table of the rows on success, none on failure.</summary>
        public List<DataTable> Tables { get; } = new List<DataTable>();
        #endregion

        #region Constructors
        /// <summary>
        /// A failed result carrying the service's message.
        /// </summary>
        public DataSet(string message)
        {
            Message = message;
        }

        /// <summary>
        /// A successful result holding the given rows as one table.
        /// </summary>
        public DataSet(IEnumerable<JObject> rows)
        {
            Success = true;
            Tables.Add(new DataTable(rows));
        }
        #endregion
    }

    /// <summary>
    /// The rows of one table of a DataSet.
    /// </summary>
    public class DataTable
    {
        /// <summary>The rows, in the order the service returned them.</summary>
        public List<DataRow> Rows { get; }

        /// <summary>
        /// A table of the given rows.
        /// </summary>
        public DataTable(IEnumerable<JObject> rows)
        {
            Rows = rows.Select(r => new DataRow(r)).ToList();
        }
    }

    /// <summary>
    /// One row of a DataTable, read column by column.
    /// </summary>
    public class DataRow
    {
        private readonly JObject o_Row;

        /// <summary>
        /// A row over the columns the service returned.
        /// </summary>
        public DataRow(JObject row)
        {
            o_Row = row;
        }

        /// <summary>
        /// The column's value converted to T (e.g. "1" to 1); the default of T when the row has no
        /// such column or it is null.
        /// </summary>
        public T Get<T>(string column)
        {
            JToken t_Value = o_Row[column];
            if (t_Value == null || t_Value.Type == JTokenType.Null)
                return default(T);

            return t_Value.ToObject<T>();
        }
    }
}
