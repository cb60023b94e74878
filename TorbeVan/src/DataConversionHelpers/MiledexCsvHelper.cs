/*
 * Wraps CsvHelper to write collections or DataTables to CSV files or bytes, and to read CSV from
 * files, bytes or strings into typed objects, string-only DataTables or JSON arrays; the last
 * method turns JSON array text into CSV text. Every method builds its own reader or writer and
 * configuration, so calls share no state, and the default delimiter is a semicolon throughout.
 * Writers take columns from an automatic map of the record type or from a given class map, with
 * optional per-call date and decimal formats. Readers match headers through HeaderForMatch and
 * return fully built results.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using Newtonsoft.Json.Linq;

namespace TorbeVan.DataConversionHelpers
{
    public static class MiledexCsvHelper
    {
        /// <summary>
        /// The header and member names are compared after this: lower-cased unless the match is
        /// case sensitive, and with all white space taken out when ignoreWhiteSpace is set.
        /// </summary>
        private static Func<string, string> HeaderForMatch(bool isHeaderCaseSensetive, bool ignoreWhiteSpace = false)
        {
            // Example: case-insensitive with white space ignored turns the header " Unit Price"
            // into "unitprice", which then matches a member named UnitPrice. ToLower uses the
            // current culture.
            return h =>
            {
                if (ignoreWhiteSpace)
                    h = Regex.Replace(h, @"\s", "");
                return isHeaderCaseSensetive ? h : h.ToLower();
            };
        }

        /// <summary>
        /// Replaces the file with an optional header line and then one row per record, with columns
        /// taken from T's public members in their auto-mapped order.
        /// </summary>
        public static void WriteToFile<T>(string savingFilepath, IEnumerable<T> collectionToWrite, string delimeter = ";", bool withHeaders = true, Encoding encoding = null, string dateTimeOutputFormat = null, string decimalOutputFormat = null) where T : class
        {
            // The format is registered on a cache that only this call's writer uses, so it does
            // not carry over to later CsvHelper calls.
            var typeConverterOptions = new TypeConverterOptionsCache();
            // An empty or null format leaves CsvHelper's default conversion for that type.
            if (!string.IsNullOrEmpty(dateTimeOutputFormat))
            {
                typeConverterOptions.AddOptions<DateTime>(new TypeConverterOptions
                {
                    Formats = new[] { dateTimeOutputFormat }
                });
            }

            // Registered the same way as above, for this call's decimals only.
            if (!string.IsNullOrEmpty(decimalOutputFormat))
            {
                typeConverterOptions.AddOptions<decimal>(new TypeConverterOptions
                {
                    Formats = new[] { decimalOutputFormat }
                });
            }

            // A null encoding means UTF-8; with Encoding.UTF8 the StreamWriter starts the file
            // with a byte order mark.
            encoding = encoding ?? Encoding.UTF8;

            using (var streamWriter = new StreamWriter(savingFilepath, false, encoding))
            {
                using (var csv = new CsvWriter(streamWriter))
                {
                    // From here on this writer's DateTime and decimal fields use the formats
                    // registered above.
                    csv.Configuration.TypeConverterOptionsCache = typeConverterOptions;
                    var map = csv.Configuration.AutoMap<T>();
                    csv.Configuration.RegisterClassMap(map);

                    csv.Configuration.HasHeaderRecord = withHeaders;
                    csv.Configuration.Delimiter = delimeter;
                    ((Configuration)csv.Configuration).Encoding = encoding;

                    // WriteRecord does not emit a header on its own, so the header row is written
                    // here and ended with NextRecord before the first data row; HasHeaderRecord
                    // alone would not add it.
                    if (withHeaders)
                    {
                        csv.WriteHeader<T>();
                        csv.NextRecord();
                    }
                    // Records are written as the sequence is enumerated, so a lazy sequence runs
                    // once here; an empty one leaves just the header line, or an empty file.
                    foreach (var record in collectionToWrite)
                    {
                        csv.WriteRecord(record);
                        csv.NextRecord();
                    }
                }
            }
        }

        /// <summary>
        /// Same output as WriteToFile but returned as bytes; the decimal format option is not
        /// offered here, so decimals use the default format.
        /// </summary>
        public static byte[] WriteToMemory<T>(IEnumerable<T> collectionToWrite, string delimeter = ";", bool withHeaders = true, Encoding encoding = null, string dateTimeOutputFormat = null) where T : class
        {
            var typeConverterOptions = new TypeConverterOptionsCache();
            if (!string.IsNullOrEmpty(dateTimeOutputFormat))
            {
                typeConverterOptions.AddOptions<DateTime>(new TypeConverterOptions
                {
                    Formats = new[] { dateTimeOutputFormat }
                });
            }

            // Null means UTF-8, whose byte order mark the StreamWriter puts at the start of the
            // returned bytes.
            encoding = encoding ?? Encoding.UTF8;

            using (var memory = new MemoryStream())
            using (var streamWriter = new StreamWriter(memory, encoding))
            {
                using (var csv = new CsvWriter(streamWriter))
                {
                    csv.Configuration.TypeConverterOptionsCache = typeConverterOptions;
                    var map = csv.Configuration.AutoMap<T>();
                    csv.Configuration.RegisterClassMap(map);

                    csv.Configuration.HasHeaderRecord = withHeaders;
                    csv.Configuration.Delimiter = delimeter;
                    ((Configuration)csv.Configuration).Encoding = encoding;

                    if (withHeaders)
                    {
                        csv.WriteHeader<T>();
                        csv.NextRecord();
                    }

                    // WriteRecords ends each row itself, so no NextRecord follows it.
                    csv.WriteRecords(collectionToWrite);
                    // Flush moves the writer's buffered text into the MemoryStream; ToArray before
                    // it could return an empty or partial array, and the copy is taken before the
                    // using blocks dispose the stream.
                    streamWriter.Flush();
                    return memory.ToArray();
                }
            }
        }

        /// <summary>
        /// Writes only the header line of T's auto-mapped members, replacing the file;
        /// StreamWriter(path) writes UTF-8 without a byte order mark, unlike WriteToFile's default.
        /// </summary>
        public static void WriteHeaders<T>(string savingFilepath, string delimeter = ";") where T : class
        {
            using (var streamWriter = new StreamWriter(savingFilepath))
            {
                using (var csv = new CsvWriter(streamWriter))
                {
                    var map = csv.Configuration.AutoMap<T>();
                    csv.Configuration.RegisterClassMap(map);

                    csv.Configuration.HasHeaderRecord = true;
                    csv.Configuration.Delimiter = delimeter;

                    csv.WriteHeader<T>();
                    csv.NextRecord();
                }
            }
        }

        /// <summary>
        /// Writes like WriteToFile&lt;T&gt;, but columns and header names come from TClassMap
        /// instead of an automatic map; there are no format or encoding options, so the file is
        /// UTF-8 without a byte order mark.
        /// </summary>
        public static void WriteToFile<TOutType, TClassMap>(string savingFilepath, IEnumerable<TOutType> collectionToWrite, string delimeter = ";", bool hasHeaders = true) where TOutType : class where TClassMap : ClassMap
        {
            using (var streamWriter = new StreamWriter(savingFilepath))
            using (var csv = new CsvWriter(streamWriter))
            {
                // RegisterClassMap<TClassMap> builds the map instance itself, so TClassMap must be
                // creatable without arguments.
                var classMap = csv.Configuration.RegisterClassMap<TClassMap>();
                csv.Configuration.RegisterClassMap(classMap);

                csv.Configuration.HasHeaderRecord = hasHeaders;
                csv.Configuration.Delimiter = delimeter;

                if (hasHeaders)
                {
                    csv.WriteHeader<TOutType>();// Write columns
                    csv.NextRecord();
                }
                foreach (var record in collectionToWrite)
                {
                    csv.WriteRecord(record);// Write row for each entry in query
                    csv.NextRecord();
                }
            }
        }

        /// <summary>
        /// Same flow as the TClassMap overload, but with a map instance supplied by the caller and
        /// an optional decimal format; output is UTF-8 without a byte order mark.
        /// </summary>
        public static void WriteToFile<TOutType>(string savingFilepath, IEnumerable<TOutType> collectionToWrite, ClassMap csvClassMap, string delimeter = ";", bool hasHeaders = true, string decimalOutputFormat = null) where TOutType : class
        {
            // Same per-call cache as WriteToFile<T>; with no format it stays empty and decimals
            // use the default conversion.
            var typeConverterOptions = new TypeConverterOptionsCache();
            if (!string.IsNullOrEmpty(decimalOutputFormat))
            {
                typeConverterOptions.AddOptions<decimal>(new TypeConverterOptions
                {
                    Formats = new[] { decimalOutputFormat }
                });
            }

            using (var streamWriter = new StreamWriter(savingFilepath))
            using (var csv = new CsvWriter(streamWriter))
            {
                csv.Configuration.TypeConverterOptionsCache = typeConverterOptions;
                csv.Configuration.RegisterClassMap(csvClassMap);
                csv.Configuration.HasHeaderRecord = hasHeaders;
                csv.Configuration.Delimiter = delimeter;

                if (hasHeaders)
                {
                    csv.WriteHeader<TOutType>();// Write columns
                    csv.NextRecord();
                }
                foreach (var record in collectionToWrite)
                {
                    csv.WriteRecord(record);// Write row for each entry in query
                    csv.NextRecord();
                }
            }
        }

        /// <summary>
        /// Maps rows to T by auto-mapping, matching header names after white space is removed and,
        /// unless the match is case sensitive, after lower-casing.
        /// </summary>
        public static IEnumerable<T> ReadFromFileToObjects<T>(string url, string delimeter = ";", bool hasHeaders = true, bool ignoreQuotes = true, char quoteField = '"', bool isHeaderCaseSensetive = true, Func<string[], bool> skipRecordsFunc = null, Encoding encoding = null, bool throwOnMissedField = true)
        {
            encoding = encoding ?? Encoding.UTF8;
            
            // The whole file is read into one string first, so the file is closed before parsing
            // starts.
            var csvReader = new CsvReader(new StringReader(File.ReadAllText(url, encoding)));

            csvReader.Configuration.HasHeaderRecord = hasHeaders;
            csvReader.Configuration.PrepareHeaderForMatch = HeaderForMatch(isHeaderCaseSensetive, ignoreWhiteSpace: true);
            csvReader.Configuration.Delimiter = delimeter;
            // With ignoreQuotes true, quote characters are ordinary text: a field written as "a;b"
            // splits at the semicolon and keeps its quotes. quoteField matters only when
            // ignoreQuotes is false.
            csvReader.Configuration.IgnoreQuotes = ignoreQuotes;
            csvReader.Configuration.Quote = quoteField;
            // With both handlers off, a member with no matching header or a row with too few
            // fields no longer throws.
            if (!throwOnMissedField) { csvReader.Configuration.HeaderValidated = null; csvReader.Configuration.MissingFieldFound = null; }
            // Numbers and dates parse culture-invariantly, so "1.5" reads as one and a half even
            // where the machine's culture uses a decimal comma.
            csvReader.Configuration.CultureInfo = CultureInfo.InvariantCulture;

            csvReader.Configuration.AutoMap<T>();

            // The function gets each row's raw fields and returning true drops the row, for
            // example fields => fields.All(string.IsNullOrEmpty) to skip blank lines.
            if (skipRecordsFunc != null)
                csvReader.Configuration.ShouldSkipRecord = skipRecordsFunc;

            // ToList parses everything now, so bad data throws here rather than where the result
            // is enumerated.
            return csvReader.GetRecords<T>().ToList();
        }

        /// <summary>
        /// Same settings as ReadFromFileToObjects, reading from a byte array instead of a file.
        /// </summary>
        public static IEnumerable<T> ReadFromByteArrayToObjects<T>(byte[] array, string delimeter = ";", bool hasHeaders = true, bool ignoreQuotes = true, char quoteField = '"', bool isHeaderCaseSensetive = true, Func<string[], bool> skipRecordsFunc = null, Encoding encoding = null, bool throwOnMissedField = true)
        {
            encoding = encoding ?? Encoding.UTF8;

            using (var memory = new MemoryStream(array))
            using (var streamReader = new StreamReader(memory, encoding))
            {
                var csvReader = new CsvReader(streamReader);

                csvReader.Configuration.HasHeaderRecord = hasHeaders;
                csvReader.Configuration.PrepareHeaderForMatch = HeaderForMatch(isHeaderCaseSensetive, ignoreWhiteSpace: true);
                csvReader.Configuration.Delimiter = delimeter;

                csvReader.Configuration.IgnoreQuotes = ignoreQuotes;
                csvReader.Configuration.Quote = quoteField;
                if (!throwOnMissedField) { csvReader.Configuration.HeaderValidated = null; csvReader.Configuration.MissingFieldFound = null; }
                csvReader.Configuration.CultureInfo = CultureInfo.InvariantCulture;

                csvReader.Configuration.AutoMap<T>();

                if (skipRecordsFunc != null)
                    csvReader.Configuration.ShouldSkipRecord = skipRecordsFunc;

                // ToList has to run inside the using blocks: a lazy result would be read after the
                // stream is disposed.
                return csvReader.GetRecords<T>().ToList();
            }
        }

        /// <summary>
        /// Reads through TClassMap instead of an automatic map; quotes are always ordinary text,
        /// header white space is kept, and with no culture set, values parse in the current
        /// culture.
        /// </summary>
        public static IEnumerable<TOutType> ReadFromFileToMapping<TOutType, TClassMap>(string url, string delimeter = ";", bool hasHeaders = true, bool isHeaderCaseSensetive = true) where TClassMap : ClassMap
        {
            // File.ReadAllText without an encoding detects a byte order mark and otherwise reads
            // UTF-8.
            var csv = new CsvReader(new StringReader(File.ReadAllText(url)))
            {
                Configuration =
                {
                    Delimiter = delimeter,
                    IgnoreQuotes = true,
                    HasHeaderRecord = hasHeaders,
                    PrepareHeaderForMatch = HeaderForMatch(isHeaderCaseSensetive)
                }
            };

            csv.Configuration.RegisterClassMap<TClassMap>();
            return csv.GetRecords<TOutType>().ToList();
        }

        /// <summary>
        /// Builds a table whose columns are all strings, named from the header row or, without
        /// headers, Column_1, Column_2 and so on up to the first row's field count.
        /// </summary>
        public static DataTable ReadFromFileToDataTable(string url, string delimeter = ";", bool hasHeaders = true, bool isHeaderCaseSensetive = true, bool stripQuotes = true, bool ignoreQuotes = true)
        {
            var csv = new CsvReader(new StringReader(File.ReadAllText(url)));

            csv.Configuration.Delimiter = delimeter;
            csv.Configuration.IgnoreQuotes = ignoreQuotes;
            csv.Configuration.HasHeaderRecord = hasHeaders;
            csv.Configuration.PrepareHeaderForMatch = HeaderForMatch(isHeaderCaseSensetive);

            var table = new DataTable();
            var headersRead = false;
            // The header row is consumed before the loop, so the loop sees only data rows.
            if (hasHeaders && csv.Read())
                csv.ReadHeader();

            while (csv.Read())
            {
                // Columns are created on the first data row, so a file with a header but no rows
                // gives a table with no columns.
                if (!headersRead)
                {
                    if (hasHeaders)
                    {
                        // HeaderRecord holds the raw header text, so HeaderForMatch does not
                        // change column names; a repeated name makes Columns.Add throw.
                        foreach (var header in csv.Context.HeaderRecord)
                        {
                            var value = (stripQuotes) ? header.Replace("\"", "") : header;
                            table.Columns.Add(value, typeof(string));
                        }
                    }
                    else
                    {
                        // Without headers the first row fixes the column count: a later, longer
                        // row makes Rows.Add throw, and a shorter one leaves its last cells as
                        // DBNull.
                        for (var i = 0; i < csv.Context.Record.Length; i++)
                        {
                            table.Columns.Add($"Column_{i + 1}", typeof(string));
                        }
                    }
                }
                headersRead = true;

                // stripQuotes removes every double quote, inner ones too, so 5" screen becomes 5
                // screen; it matters mostly with ignoreQuotes true, where quotes stay in the field
                // text.
                if (stripQuotes)
                    table.Rows.Add(csv.Context.Record.Select(s => s.Replace("\"", "")).ToArray());
                else
                    table.Rows.Add(csv.Context.Record);
            }

            return table;
        }

        /// <summary>
        /// Parses CSV text into a string-only table just as ReadFromFileToDataTable does, then
        /// turns each row into a JSON object keyed by column name.
        /// </summary>
        public static JArray ReadFromStringToJArray(string csvRaw, string delimeter = ";", bool hasHeaders = true, bool isHeaderCaseSensetive = true, bool stripQuotes = true, bool ignoreQuotes = true)
        {
            var csv = new CsvReader(new StringReader(csvRaw));

            csv.Configuration.Delimiter = delimeter;
            csv.Configuration.IgnoreQuotes = ignoreQuotes;
            csv.Configuration.HasHeaderRecord = hasHeaders;
            csv.Configuration.PrepareHeaderForMatch = HeaderForMatch(isHeaderCaseSensetive);

            var table = new DataTable();
            var headersRead = false;
            if (hasHeaders && csv.Read())
                csv.ReadHeader();

            while (csv.Read())
            {
                if (!headersRead)
                {
                    if (hasHeaders)
                    {
                        foreach (var header in csv.Context.HeaderRecord)
                        {
                            var value = (stripQuotes) ? header.Replace("\"", "") : header;
                            table.Columns.Add(value, typeof(string));
                        }
                    }
                    else
                    {
                        for (var i = 0; i < csv.Context.Record.Length; i++)
                        {
                            table.Columns.Add($"Column_{i + 1}", typeof(string));
                        }
                    }
                }
                headersRead = true;

                if (stripQuotes)
                    table.Rows.Add(csv.Context.Record.Select(s => s.Replace("\"", "")).ToArray());
                else
                    table.Rows.Add(csv.Context.Record);
            }

            var arr = new JArray();
            foreach (DataRow dtRow in table.Rows)
            {
                var obj = new JObject();
                foreach (DataColumn col in table.Columns)
                {
                    // Every value becomes a JSON string, and a short row's empty cells hold
                    // DBNull, whose text is empty. Example: header id;name and row 1;x give
                    // {"id":"1","name":"x"}.
                    obj[col.ColumnName] = dtRow[col] == null ? "" : dtRow[col].ToString();
                }
                arr.Add(obj);
            }

            return arr;
        }

        /// <summary>
        /// Byte-array form of ReadFromFileToMapping, decoding with the given encoding or UTF-8;
        /// ToList runs before the stream is disposed.
        /// </summary>
        public static IEnumerable<TOutType> ReadFromByteArrayToMapping<TOutType, TClassMap>(byte[] array, string delimeter = ";", bool hasHeaders = true, bool isHeaderCaseSensetive = true, Encoding encoding = null) where TClassMap : ClassMap
        {
            encoding = encoding ?? Encoding.UTF8;

            using (var memory = new MemoryStream(array))
            using (var reader = new StreamReader(memory, encoding))
            {
                var csv = new CsvReader(reader)
                {
                    Configuration =
                    {
                        Delimiter = delimeter,
                        IgnoreQuotes = true,
                        HasHeaderRecord = hasHeaders,
                        PrepareHeaderForMatch = HeaderForMatch(isHeaderCaseSensetive)
                    }
                };

                csv.Configuration.RegisterClassMap<TClassMap>();
                return csv.GetRecords<TOutType>().ToList();
            }
        }

        /// <summary>
        /// withHeaders does not write a header row: when false it leaves out the first column, in
        /// the header line and in every data row; the header line is driven by withColumnNames.
        /// </summary>
        public static void WriteToFileFromDataTable(string savingFilepath, DataTable dataTable, string delimeter = ";", bool withHeaders = true, bool withColumnNames = true, bool wrapQuotes = false, Encoding encoding = null)
        {
            // Null means UTF-8, with a byte order mark at the start of the file.
            if (encoding == null)
                encoding = Encoding.UTF8;

            using (var streamWriter = new StreamWriter(savingFilepath, false, encoding))
            {
                using (var csv = new CsvWriter(streamWriter))
                {
                    #region [ - - - - - WRITE HEADERS - - - - - ]
                    // Configure delimiter to use
                    csv.Configuration.Delimiter = delimeter;

                    if (withColumnNames)
                    {
                        // Write columns
                        foreach (DataColumn column in dataTable.Columns)
                        {
                            if (!withHeaders && column.Ordinal == 0) continue;
                            csv.WriteField(column.ColumnName, wrapQuotes);
                        }

                        csv.NextRecord();
                    }

                    #endregion

                    #region [ - - - - - WRITE CONTENT - - - - - ]

                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        // Starting at 1 drops column 0, as the header line above does.
                        for (var i = (withHeaders) ? 0 : 1; i < dataTable.Columns.Count; i++)
                        {
                            // Cells are written through ToString: DBNull gives an empty field, and
                            // dates and numbers take the current culture's format.
                            csv.WriteField(dataRow[i] == null ? "" : dataRow[i].ToString(), wrapQuotes);
                        }
                        csv.NextRecord();
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Flattens a JSON array of objects into CSV text, one row per object and one field per
        /// property; unlike the other writers, headers are off by default.
        /// </summary>
        public static string JarrayStringToCsvString(string jarrayString, string delimeter = ";", bool withHeaders = false)
        {
            var csvConfig = new Configuration {Delimiter = delimeter};

            // Writer and reader share one MemoryStream: the CSV is written, flushed, rewound and
            // read back as a string; StreamWriter(stream) writes UTF-8 without a byte order mark.
            using (var memoryStream = new MemoryStream())
            using (var reader = new StreamReader(memoryStream))
            using (var textWriter = new StreamWriter(memoryStream))
            using (var csvWriter = new CsvWriter(textWriter, csvConfig))
            {
                var source = JArray.Parse(jarrayString);

                // Header names come from the first element's properties only, with the delimiter
                // replaced by spaces; an empty array gives an empty string either way.
                if (withHeaders && source.Count > 0)
                {
                    foreach (var head in source[0])
                    {
                        var obj = (JProperty)head;
                        csvWriter.WriteField(obj.Name.Replace(delimeter, " "));
                    }
                    csvWriter.NextRecord();
                }

                //for each row
                foreach (var row in source)
                {
                    // Fields follow each object's own property order and count, so columns line up
                    // with the header only when every object has the first one's properties in the
                    // same order.
                    foreach (var elem in row)
                    {
                        // Children of an object are JProperty tokens; this test catches rows that
                        // are themselves arrays, whose nested objects or arrays become empty
                        // fields, while a plain value in such a row fails the JProperty cast.
                        if (elem.Type == JTokenType.Object | elem.Type == JTokenType.Array)
                        {
                            csvWriter.WriteField("");
                            continue;
                        }

                        var obj = (JProperty)elem;
                        if (obj.Value.Type == JTokenType.Object | obj.Value.Type == JTokenType.Array)
                        {
                            csvWriter.WriteField("");
                            continue;
                        }

                        if (obj.Value.Type == JTokenType.Null)
                        {
                            csvWriter.WriteField("");
                            continue;
                        }

                        // JArray.Parse turns ISO-looking date strings into Date tokens, which are
                        // rewritten to seconds precision with no fraction or zone.
                        if (obj.Value.Type == JTokenType.Date)
                        {
                            csvWriter.WriteField(((DateTime)obj.Value).ToString("yyyy-MM-ddTHH:mm:ss"));
                        }
                        else
                        {
                            // Delimiters inside values become spaces: with ";" the value a;b is
                            // written as a b.
                            csvWriter.WriteField(obj.Value.ToString().Replace(delimeter, " "));
                        }
                    }
                    csvWriter.NextRecord();
                }

                // Flushed before rewinding, or the reader would find the stream empty or short.
                textWriter.Flush();

                memoryStream.Position = 0;

                return reader.ReadToEnd();
            }
        }
    }
}
#pragma warning restore 1591
