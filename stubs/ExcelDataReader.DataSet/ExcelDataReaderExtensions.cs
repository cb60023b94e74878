// Stand-in for the ExcelDataReader.DataSet package, which is not served here: only the members
// that TorbeVan's MiledexExcelHelper calls. The reading itself is done by ExcelDataReader.
using System;
using System.Data;

namespace ExcelDataReader
{
    public class ExcelDataTableConfiguration
    {
        public bool UseHeaderRow { get; set; }
    }

    public class ExcelDataSetConfiguration
    {
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        /// <summary>
        /// One DataTable per worksheet; with UseHeaderRow the first row gives the column names.
        /// </summary>
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
        {
            var dataSet = new DataSet();
            do
            {
                var table = new DataTable(reader.Name);
                var useHeaderRow = configuration?.ConfigureDataTable?.Invoke(reader)?.UseHeaderRow ?? false;
                var first = true;
                while (reader.Read())
                {
                    if (first)
                    {
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            var name = useHeaderRow ? Convert.ToString(reader.GetValue(i)) : null;
                            table.Columns.Add(string.IsNullOrEmpty(name) || table.Columns.Contains(name) ? "Column" + i : name, typeof(object));
                        }
                        first = false;
                        if (useHeaderRow) continue;
                    }
                    var values = new object[reader.FieldCount];
                    for (var i = 0; i < values.Length; i++)
                        values[i] = reader.GetValue(i) ?? DBNull.Value;
                    table.Rows.Add(values);
                }
                dataSet.Tables.Add(table);
            } while (reader.NextResult());
            return dataSet;
        }
    }
}
