/*
 * Turns the first worksheet of an xls or xlsx file, given as bytes, into a list of objects:
 * ExcelDataReader loads it into a DataSet and each row fills one new T. Only properties marked
 * with ExcelMappingAttribute are set, each from the column at its index, after an optional check
 * of that column's name. GetMappingProperties resolves the attributes into ExcelMapping entries
 * keyed by column index, and SetModelProperty converts each cell value to its property's type. Any
 * failure surfaces as one wrapped Exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ExcelDataReader;

// ReSharper disable once CheckNamespace

namespace TorbeVan.DataConversionHelpers
{
    /// <summary>
    /// Used for mapping Excel Columns to Object Properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ExcelMappingAttribute : Attribute
    {
        /// <summary>
        /// Zero-based position among the sheet's columns; 0 is the first column.
        /// </summary>
        public int ColumnIndex { get; set; }
        /// <summary>
        /// Null when the one-argument constructor is used, which turns the header name check off.
        /// </summary>
        public string ColumnNameInExcelFile { get { return _columnNameInExcelFile; } }
        private readonly string _columnNameInExcelFile;

        /// <summary>
        /// Private, so every use of the attribute must pass a column index.
        /// </summary>
        private ExcelMappingAttribute() { }

        /// <summary>
        /// Constructor used for mapping Excel Columns to Object Properties. 
        /// </summary>
        /// <param name="columnIndex">Excel Column index.</param>
        public ExcelMappingAttribute(int columnIndex)
        {
            if (columnIndex < 0)
            {
                throw new ArgumentOutOfRangeException("columnIndex", "Provided argument columnIndex has incorrect value. Arguments must contain valid value.");
            }
            ColumnIndex = columnIndex;
        }

        /// <summary>
        /// Constructor used for mapping Excel Columns to Object Properties. 
        /// </summary>
        /// <param name="columnIndex">Excel Column index.</param>
        /// <param name="columnNameInExcelFile">Expected Excel Column name. Used for additional validation.</param>
        public ExcelMappingAttribute(int columnIndex, string columnNameInExcelFile)
        {
            if (columnIndex < 0)
            {
                throw new ArgumentOutOfRangeException("columnIndex", "Provided argument columnIndex has incorrect value. Arguments must contain valid value.");
            }

            // Blank names are refused here because GetMappingProperties skips the name check for
            // them.
            if (string.IsNullOrWhiteSpace(columnNameInExcelFile))
            {
                throw new ArgumentOutOfRangeException("columnNameInExcelFile", "Provided argument columnNameInExcelFile has incorrect value. Argument can't be null, empty string or whitespaces.");
            }

            ColumnIndex = columnIndex;
            _columnNameInExcelFile = columnNameInExcelFile;
        }
    }

    /// <summary>
    /// One attributed property resolved to its column; GetMappingProperties keys these by column
    /// index.
    /// </summary>
    internal class ExcelMapping
    {
        public int ColumnIndex { get; set; }
        public string PropertyName { get; set; }
        public Type PropertyType { get; set; }

        public ExcelMapping() { }
    }

    /// <summary>
    /// Class used for converting Excel to Objects.
    /// </summary>
    public static class MiledexExcelHelper
    {
        /// <summary>
        /// Reads the attribute from each public property of T; two properties on one index throw
        /// IndexOutOfRangeException, and properties without the attribute are ignored.
        /// </summary>
        private static IDictionary<int, ExcelMapping> GetMappingProperties<T>(IEnumerable<DataColumn> headers)
        {
            //Scan for properties decorated with attribute
            var mappingProperties = new Dictionary<int, ExcelMapping>();
            var properties = typeof(T).GetProperties();
            foreach (PropertyInfo property in properties)
            {
                Attribute attribute = Attribute.GetCustomAttribute(property, typeof(ExcelMappingAttribute));

                if (attribute != null)
                {
                    ExcelMappingAttribute excelMapping = (ExcelMappingAttribute)attribute;
                    var columnIndex = excelMapping.ColumnIndex;

                    //Check for previous entry.
                    if (mappingProperties.ContainsKey(columnIndex))
                    {
                        throw new IndexOutOfRangeException($"Excel mapping error: mappings collection already contains mapping {columnIndex}.");
                    }

                    //Verify Excel headers
                    var columnNameInExcelFile = excelMapping.ColumnNameInExcelFile;
                    // The name check runs only when a name was given; an index past the last
                    // column then makes ElementAt throw, whereas without a name such a property is
                    // simply never filled.
                    if (!String.IsNullOrWhiteSpace(columnNameInExcelFile))
                    {
                        var headerName = headers.ElementAt(columnIndex).ColumnName;
                        // Ordinal, case-sensitive comparison, so "Name" against a header "name"
                        // throws. Without a header row the column names are generated by
                        // ExcelDataReader, and a named mapping must match those.
                        if (!String.Equals(columnNameInExcelFile, headerName))
                        {
                            throw new ArgumentOutOfRangeException("headerName", "Expected column name is: " + columnNameInExcelFile + ", actual column name was: " + headerName);
                        }
                    }

                    mappingProperties.Add(columnIndex, new ExcelMapping { ColumnIndex = columnIndex, PropertyName = property.Name, PropertyType = property.PropertyType });
                }
            }

            return mappingProperties;
        }

        /// <summary>
        /// Guid and DateTime are parsed from the cell's text, DateTime in the current culture; all
        /// else goes through Convert.ChangeType, so a numeric cell's double 3.0 fills an int as 3,
        /// and 2.5 rounds to even, giving 2.
        /// </summary>
        private static void SetModelProperty<T>(T model, string propertyName, object value)
        {
            var propertyInfo = model.GetType().GetProperty(propertyName);
            object safeValue;

            // Exact type tests: Guid? or DateTime? properties fall through to Convert.ChangeType,
            // which throws for a Nullable target type.
            if (propertyInfo.PropertyType == typeof(Guid))
            {
                safeValue = Guid.Parse(value.ToString());
            }
            else if (propertyInfo.PropertyType == typeof(DateTime))
            {
                safeValue = DateTime.Parse(value.ToString());
            }
            else
            {
                // An empty cell arrives as DBNull, which cannot convert to number types; the
                // caller's catch wraps that error.
                safeValue = Convert.ChangeType(value, propertyInfo.PropertyType);
            }

            propertyInfo.SetValue(model, safeValue);
        }

        /// <summary>
        /// Converts byte array to object collection and auto maps object properties to excel columns depending on ExcelMappingAttribute value
        /// </summary>
        /// <typeparam name="T">Mapping object</typeparam>
        /// <param name="byteArray">Excel file in byteArray format</param>
        /// <param name="fileExtension">Excel file extension. xls or xlsx</param>
        /// <param name="removeColumnNames">Remove column names, or use first row as header</param>
        /// <param name="encoding">File encoding type</param>
        /// <returns>Mapped object collection</returns>
        public static IEnumerable<T> ConvertByteArrayToObjects<T>(this byte[] byteArray, string fileExtension, bool removeColumnNames, Encoding encoding = null) where T : new()
        {
            try
            {
                var result = new List<T>();
                // This encoding only serves the reader as a fallback for files that do not state
                // their own.
                encoding = encoding ?? Encoding.GetEncoding(1252);

                using (var datafile = new MemoryStream(byteArray))
                {
                    ExcelDataReader.ExcelReaderConfiguration configuration = new ExcelDataReader.ExcelReaderConfiguration()
                    {
                        FallbackEncoding = encoding
                    };

                    // Only the exact text "xlsx" picks the Open XML reader; "XLSX", ".xlsx" or
                    // anything else is opened as a binary xls file.
                    using (var excelReader = (fileExtension == "xlsx")
                        ? ExcelDataReader.ExcelReaderFactory.CreateOpenXmlReader(datafile, configuration)
                        : ExcelDataReader.ExcelReaderFactory.CreateBinaryReader(datafile, configuration)
                        )
                    {
                        // UseHeaderRow true makes the first sheet row the column names and drops
                        // it from the data; false keeps it as data, so it is mapped like any other
                        // row.
                        ExcelDataReader.ExcelDataSetConfiguration dataTableConfiguration = new ExcelDataReader.ExcelDataSetConfiguration()
                        {
                            ConfigureDataTable = _ => new ExcelDataReader.ExcelDataTableConfiguration()
                            {
                                UseHeaderRow = removeColumnNames
                            }
                        };

                        var dataSet = excelReader.AsDataSet(dataTableConfiguration);
                        // Only the first worksheet is read; a workbook without sheets yields an
                        // empty list.
                        if (dataSet.Tables.Count > 0)
                        {
                            var dataTable = dataSet.Tables[0];
                            var headers = new DataColumn[dataTable.Columns.Count];
                            dataTable.Columns.CopyTo(headers, 0);

                            for (int rowIndex = 0; rowIndex < dataTable.Rows.Count; rowIndex++)
                            {
                                T toInsert = new T();
                                // The mappings are rebuilt for each row with the same result, so
                                // with no data rows attribute errors never surface.
                                var properties = GetMappingProperties<T>(headers);

                                var row = dataTable.Rows[rowIndex];
                                for (int columnIndex = 0; columnIndex < dataTable.Columns.Count; columnIndex++)
                                {
                                    // Columns without a mapped property are skipped, and
                                    // properties mapped beyond the last column keep their default
                                    // values.
                                    if (properties.ContainsKey(columnIndex))
                                    {
                                        SetModelProperty(toInsert, properties[columnIndex].PropertyName, row[columnIndex]);
                                    }
                                }
                                result.Add(toInsert);
                            }
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                // Every error, including format and cast errors from SetModelProperty, is
                // re-thrown as a plain Exception that keeps the original as inner exception.
                throw new Exception($"Unable deserialize Excel data. Error: {ex.Message}. Stack trace: {ex.StackTrace}", ex);
            }
        }
    }
}
