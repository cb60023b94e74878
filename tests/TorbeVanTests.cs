/*
 * Tests a helper library against real files, byte arrays and strings. They cover CSV, DataTable,
 * JSON array, Excel, XML and JSON conversion, the Hogia employee text format, country lookup,
 * hashing, list chunking and web date parsing. Each test writes to its own uniquely named temp
 * file and reads it back, so no test depends on another's output. The one exception is the static
 * HogiaHelper.FieldsToAlwaysInclude, which one test sets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper.Configuration;
using Newtonsoft.Json.Linq;
using TorbeVan.CollectionHelpers;
using TorbeVan.DataConversionHelpers;
using TorbeVan.DataConversionHelpers.HogiaHelper;
using TorbeVan.DataConversionHelpers.HogiaHelper.Models;
using TorbeVan.OtherHelpers;
using TorbeVan.StringHelpers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// CSV fixture type; When carries a time of day so date formatting shows up in the written
    /// text.
    /// </summary>
    public class Row
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime When { get; set; }
    }

    /// <summary>
    /// Maps only Id and Name, under the headers Nr and Namn, so CSV written through this map has
    /// two columns and no When.
    /// </summary>
    public class RowMap : ClassMap<Row>
    {
        public RowMap()
        {
            Map(r => r.Id).Name("Nr");
            Map(r => r.Name).Name("Namn");
        }
    }

    /// <summary>
    /// ExcelMapping takes a column index and, optionally, the header name that column must have.
    /// </summary>
    public class Person
    {
        [ExcelMapping(0, "Name")] public string Name { get; set; }
        [ExcelMapping(1)] public int Age { get; set; }
        [ExcelMapping(2)] public DateTime Born { get; set; }
    }

    /// <summary>
    /// Points index 1 at the expected header Name, but the workbook's column 1 is Age, so reading
    /// it must fail with the header-mismatch message.
    /// </summary>
    public class WrongPerson
    {
        [ExcelMapping(1, "Name")] public string Name { get; set; }
    }

    public enum Colour { Red, Green }

    /// <summary>
    /// The Colour property shows whether enums are written as names or as numbers.
    /// </summary>
    public class Doc
    {
        public string Title { get; set; }
        public DateTime Date { get; set; }
        public Colour Colour { get; set; }
    }

    public class TorbeVanTests
    {
        /// <summary>
        /// The first row has 13:05 and the second is midnight, so a formatted file shows both
        /// "13:05" and "00:00".
        /// </summary>
        static readonly Row[] Rows =
        {
            new Row { Id = 1, Name = "Anna", When = new DateTime(2020, 1, 31, 13, 5, 0) },
            new Row { Id = 2, Name = "Olle", When = new DateTime(2021, 2, 1) },
        };

        /// <summary>
        /// The "N" GUID format gives 32 hex digits with no hyphens, prefixed to the suffix, e.g.
        /// "…3f.csv", so parallel tests never share a file.
        /// </summary>
        static string Temp(string name) => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name);

        [Fact]
        public void Csv_ObjectsToFileAndMemoryAndBack()
        {
            var path = Temp(".csv");
            // No delimiter is given, so the default ';' is used, as the next assertion shows.
            MiledexCsvHelper.WriteToFile(path, Rows, dateTimeOutputFormat: "yyyy-MM-dd HH:mm");
            Assert.Equal(new[] { "Id;Name;When", "1;Anna;2020-01-31 13:05", "2;Olle;2021-02-01 00:00" }, File.ReadAllLines(path));
            var read = MiledexCsvHelper.ReadFromFileToObjects<Row>(path).ToList();
            Assert.Equal(new[] { "Anna", "Olle" }, read.Select(r => r.Name));
            // The round trip works because the format keeps minutes and the source value has zero
            // seconds.
            Assert.Equal(Rows[0].When, read[0].When);

            var bytes = MiledexCsvHelper.WriteToMemory(Rows, ",");
            // The output may begin with a UTF-8 byte order mark, so it is trimmed before the
            // prefix comparison.
            Assert.StartsWith("Id,Name,When" + Environment.NewLine + "1,Anna,", Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'));
            // Without dateTimeOutputFormat, When is not written in the "yyyy-MM-dd HH:mm" form.
            Assert.DoesNotContain("2020-01-31 13:05", Encoding.UTF8.GetString(bytes));
            Assert.Equal(2, MiledexCsvHelper.ReadFromByteArrayToObjects<Row>(bytes, ",").Last().Id);

            // Overwrites the file with only the header line.
            MiledexCsvHelper.WriteHeaders<Row>(path);
            Assert.Equal(new[] { "Id;Name;When" }, File.ReadAllLines(path));
        }

        [Fact]
        public void Csv_HeaderMatching()
        {
            // The headers differ from Id and Name by a space and by case, so strict default
            // matching throws.
            var bytes = Encoding.UTF8.GetBytes("i d;NAME\n7;Eva\n");
            // ToList forces enumeration, so an error raised while reading is thrown inside the
            // lambda even if reading is deferred.
            Assert.ThrowsAny<CsvHelper.CsvHelperException>(() => MiledexCsvHelper.ReadFromByteArrayToObjects<Row>(bytes).ToList());
            // With case-insensitive headers and missing fields tolerated, "i d" still binds to Id,
            // and When stays at its default.
            var row = MiledexCsvHelper.ReadFromByteArrayToObjects<Row>(bytes, isHeaderCaseSensetive: false, throwOnMissedField: false).Single();
            Assert.Equal(7, row.Id);
            Assert.Equal("Eva", row.Name);
            Assert.Equal(default(DateTime), row.When);
            // skipRecordsFunc receives the record's fields; f[1] is "Eva", so the only record is
            // dropped.
            var skipped = MiledexCsvHelper.ReadFromByteArrayToObjects<Row>(bytes, isHeaderCaseSensetive: false, throwOnMissedField: false, skipRecordsFunc: f => f[1] == "Eva");
            Assert.Empty(skipped);
        }

        [Fact]
        public void Csv_ClassMaps()
        {
            var path = Temp(".csv");
            MiledexCsvHelper.WriteToFile<Row, RowMap>(path, Rows);
            Assert.Equal(new[] { "Nr;Namn", "1;Anna", "2;Olle" }, File.ReadAllLines(path));
            Assert.Equal("Olle", MiledexCsvHelper.ReadFromFileToMapping<Row, RowMap>(path).Last().Name);

            // Passes the map instance, a "|" delimiter and false, which leaves out the header
            // line.
            MiledexCsvHelper.WriteToFile(path, Rows, new RowMap(), "|", false);
            Assert.Equal(new[] { "1|Anna", "2|Olle" }, File.ReadAllLines(path));
            var bytes = Encoding.UTF8.GetBytes("nr;namn\n5;Per\n");
            Assert.Equal(5, MiledexCsvHelper.ReadFromByteArrayToMapping<Row, RowMap>(bytes, isHeaderCaseSensetive: false).Single().Id);
        }

        [Fact]
        public void Csv_DataTablesAndJson()
        {
            var path = Temp(".csv");
            // Quoted header and value ("A", "x") are unquoted on read.
            File.WriteAllText(path, "\"A\";B\n1;\"x\"\n2;y\n");
            var table = MiledexCsvHelper.ReadFromFileToDataTable(path);
            Assert.Equal(new[] { "A", "B" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("x", table.Rows[0]["B"]);
            // Without headers the header line becomes data (3 rows), and columns are named
            // Column_1, Column_2, so index 1 is Column_2.
            var noHeader = MiledexCsvHelper.ReadFromFileToDataTable(path, hasHeaders: false);
            Assert.Equal(3, noHeader.Rows.Count);
            Assert.Equal("Column_2", noHeader.Columns[1].ColumnName);

            var arr = MiledexCsvHelper.ReadFromStringToJArray("A;B\n1;x\n");
            Assert.Equal("1", (string)arr[0]["A"]);

            var outPath = Temp(".csv");
            MiledexCsvHelper.WriteToFileFromDataTable(outPath, table);
            Assert.Equal(new[] { "A;B", "1;x", "2;y" }, File.ReadAllLines(outPath));
            MiledexCsvHelper.WriteToFileFromDataTable(outPath, table, withHeaders: false);
            Assert.Equal(new[] { "B", "x", "y" }, File.ReadAllLines(outPath));

            // Traced: ';' inside "x;y" becomes a space so it cannot split the field; null and the
            // nested object c both become empty fields; the date string is copied as is; every
            // line ends with a newline.
            var csv = MiledexCsvHelper.JarrayStringToCsvString("[{\"a\":\"x;y\",\"b\":null,\"c\":{\"d\":1},\"e\":\"2020-01-31T13:05:00\"}]", withHeaders: true);
            Assert.Equal("a;b;c;e" + Environment.NewLine + "x y;;;2020-01-31T13:05:00" + Environment.NewLine, csv);
        }

        [Fact]
        public void Excel_BytesToObjects()
        {
            // The workbook is read from a Data folder next to the test assembly.
            var bytes = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "people.xlsx"));
            var people = bytes.ConvertByteArrayToObjects<Person>("xlsx", true).ToList();
            Assert.Equal(2, people.Count);
            Assert.Equal("Olle", people[1].Name);
            Assert.Equal(34, people[0].Age);
            Assert.Equal(new DateTime(1973, 11, 20), people[1].Born);

            // Assert.Throws needs the exact type System.Exception, not a subclass.
            var ex = Assert.Throws<Exception>(() => bytes.ConvertByteArrayToObjects<WrongPerson>("xlsx", true).ToList());
            Assert.Contains("Expected column name is: Name, actual column name was: Age", ex.Message);
        }

        [Fact]
        public void Xml_RoundTrips()
        {
            var doc = new Doc { Title = "Hej", Date = new DateTime(2020, 1, 31), Colour = Colour.Green };
            var path = Temp(".xml");
            // Writes the file at path and returns the same text, which is checked on the next
            // lines.
            var xml = doc.SerializeObjectToXmlString(path, true, true);
            Assert.EndsWith("</Doc>", xml);
            Assert.Equal(xml, File.ReadAllText(path));
            Assert.Equal("Hej", MiledexXmlHelper.DeserializeXmlStringToObject<Doc>(xml).Title);
            // Reads the file back from the path.
            Assert.Equal(Colour.Green, MiledexXmlHelper.DeserializeXmlFromPatch<Doc>(path).Colour);

            var declared = doc.SerializeObjectToXmlString(path);
            Assert.Equal("Hej", MiledexXmlHelper.DeserializeXmlFromPatch<Doc>(path).Title);
            Assert.Equal(doc.Date, MiledexXmlHelper.DeserializeXmlStringToObject<Doc>(declared).Date);
            // A bare file name has no directory, so it lands in the current working directory,
            // which is why it is deleted right after.
            var bareName = Path.GetFileName(Temp(".xml"));
            doc.SerializeObjectToXmlString(bareName);
            Assert.True(File.Exists(bareName));
            File.Delete(bareName);

            // With both flags true the text starts directly at <Doc>, with no XML declaration
            // before it.
            var utf8 = MiledexXmlHelper.SerializeToXml<Doc>(doc, true, true);
            Assert.StartsWith("<Doc>", utf8, StringComparison.Ordinal);
            Assert.Equal(doc.Date, MiledexXmlHelper.DeserializeXmlFromMemory<Doc>(Encoding.UTF8.GetBytes(utf8)).Date);
        }

        [Fact]
        public void Json_IsoDatesAndEnumNames()
        {
            var doc = new Doc { Title = "x", Date = new DateTime(2020, 1, 31, 13, 5, 0), Colour = Colour.Green };
            // Dates are written as ISO 8601 without an offset, and enums as their names.
            var json = JsonSerializerHelper.Serialize(doc);
            Assert.Contains("\"Date\":\"2020-01-31T13:05:00\"", json);
            Assert.Contains("\"Colour\":\"Green\"", json);
            // SerializeToArray returns a JSON array that is indexed by position and then by
            // property.
            Assert.Equal("Green", (string)JsonSerializerHelper.SerializeToArray(new[] { doc })[0]["Colour"]);
            var back = JsonSerializerHelper.Deserialize<Doc>(json);
            Assert.Equal(doc.Date, back.Date);
            Assert.Equal(Colour.Green, back.Colour);
        }

        [Fact]
        public void Hogia_EmployeeFile()
        {
            var path = Temp(".txt");
            // Static setting: these fields are written for every employee even when empty, while
            // other empty fields are left out (checked below).
            HogiaHelper.FieldsToAlwaysInclude = new List<string> { "Kon", "Arbetsplatsnummer" };
            HogiaHelper.WriteEmployeesToFile(path, new[]
            {
                new HogiaEmployee { AnstNr = "1", Namn = "Åsa Öberg", Personligt_lonefalt_1 = 12.5m, Anstallningsdatum = new DateTime(2020, 1, 31) },
                new HogiaEmployee { AnstNr = "2" },
            }, skapadAv: "Tester");
            // The file is read as ISO-8859-1 because 'Å' is the single byte 0xC5 there, as the
            // last assertion checks.
            var lines = File.ReadAllText(path, Encoding.GetEncoding("iso-8859-1")).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(new[] { "Filhuvud", "\tTyp=\"PAExpHLP\"", "\tSkapadAv=\"Tester\"" }, lines.Take(3));
            Assert.StartsWith("DatumTid=#", lines[3]);
            Assert.Equal(2, lines.Count(l => l == "PStart"));
            Assert.Equal(2, lines.Count(l => l == "PSlut"));
            Assert.Contains("\tNamn=\"Åsa Öberg\"", lines);
            // Output names carry å/ä/ö where the property names use a/o, and decimals use a comma:
            // 12.5m becomes "12,5".
            Assert.Contains("\tPersonligt_lönefält_1=12,5", lines);
            // Dates are quoted and wrapped in '#'.
            Assert.Contains("\tAnställningsdatum=\"#2020-01-31#\"", lines);
            // Strings are quoted, so an empty Kön is "", while the numeric Arbetsplatsnummer is
            // written unquoted as 0.
            Assert.Equal(2, lines.Count(l => l == "\tKön=\"\""));
            Assert.Equal(2, lines.Count(l => l == "\tArbetsplatsnummer=0"));
            Assert.DoesNotContain(lines, l => l.StartsWith("\tPostadress") || l.StartsWith("\tAvgångsdatum") || l.StartsWith("\tPersonligt_lönefält_2"));
            Assert.Contains((byte)0xC5, File.ReadAllBytes(path));
        }

        [Fact]
        public void Countries_Lookups()
        {
            // Input is trimmed and matched case-insensitively against 2- and 3-letter codes,
            // English names ("switzerland") and native names ("日本").
            Assert.Equal("Sweden", CountryHelpers.GetCountryByName(" se ").Single().name);
            Assert.Equal("Germany", CountryHelpers.GetCountryByName("deu").Single().name);
            Assert.Equal("CH", CountryHelpers.GetCountryByName("switzerland").Single().alpha2Code);
            Assert.Equal("USA", CountryHelpers.GetCountryByName("United States").Single().alpha3Code);
            Assert.Equal("Japan", CountryHelpers.GetCountryByName("日本").Single().name);
            // "ALL" returns the whole list, while empty or blank input returns nothing.
            Assert.True(CountryHelpers.GetCountryByName("ALL").Length > 200);
            Assert.Empty(CountryHelpers.GetCountryByName(""));
            Assert.Empty(CountryHelpers.GetCountryByName("   "));
            // "Korea" is expected to yield no entry.
            Assert.Empty(CountryHelpers.GetCountryByName("Korea"));
        }

        [Fact]
        public void Hasher_KeysHashesAndSignatures()
        {
            // 32 uppercase hex digits is 16 bytes; the API key's 64 digits is 32 bytes.
            Assert.Matches("^[0-9A-F]{32}$", SimpleTextHasher.GenerateSalt());
            Assert.Matches("^[0-9A-F]{64}$", SimpleTextHasher.GenerateApiKey());
            var hash = SimpleTextHasher.GenerateHash("text", "secret");
            // 44 Base64 characters encode 32 bytes.
            Assert.Equal(44, hash.Length);
            // The secret's letter case does not change the hash.
            Assert.Equal(hash, SimpleTextHasher.GenerateHash("text", "SECRET"));
            var urlSafe = SimpleTextHasher.GenerateUrlSafeHash("text", "secret");
            // Only '+' and '=' are swapped for '_'; any '/' is left alone.
            Assert.Equal(hash.Replace("+", "_").Replace("=", "_"), urlSafe);
            // MatchSignature recomputes the hash from text and secret and compares it, so changed
            // text gives false.
            Assert.True(SimpleTextHasher.MatchSignature(hash, "text", "secret"));
            Assert.False(SimpleTextHasher.MatchSignature(hash, "other", "secret"));
        }

        [Fact]
        public void Collections_AndWebDates()
        {
            // The default chunk size is 50: 120 items split into 50, 50 and 20, and the third
            // chunk starts at item 100.
            var chunks = CollectionsMiscHelpers.SplitToSublists(Enumerable.Range(0, 120));
            Assert.Equal(new[] { 50, 50, 20 }, chunks.Select(c => c.Count));
            Assert.Equal(100, chunks[2][0]);
            Assert.Empty(CollectionsMiscHelpers.SplitToSublists(new int[0]));

            Assert.Equal(new DateTime(2020, 1, 31, 13, 5, 0), WebDateTimeHelper.ParseString("2020-01-31T13:05:00"));
            // Unparseable input falls back to the current UTC time.
            Assert.True((DateTime.UtcNow - WebDateTimeHelper.ParseString("not a date")).TotalMinutes < 1);
            // Output format is yyyy-MM-ddTHH:mm:ss with no offset.
            Assert.Equal("2020-01-31T13:05:00", WebDateTimeHelper.DateString(new DateTime(2020, 1, 31, 13, 5, 0)));
        }
    }
}
