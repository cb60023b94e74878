/*
 * Tests ApiMessageService from end to end against a SQL server started from a Python script. A
 * class fixture starts the server once and creates the shop database and three tables through the
 * service itself. Each test then sends JSON messages through a fresh ApiMessageService and checks
 * the text replies. The static credential cache and the Globals settings are shared by all tests,
 * so tests that change Globals put them back.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MSQL;
using MSQL.Repository;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a free local port, with an empty data folder, and makes
    /// the database "shop" with its tables through the service.
    /// </summary>
    public class SqlServerFixture : IDisposable
    {
        public readonly string Server;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "msql-" + Guid.NewGuid().ToString("N"));
        private readonly Process _process;

        public SqlServerFixture()
        {
            // Binding to port 0 makes the system pick a free port, which is read and then released
            // for the script to take.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sqlserver.py");
            _process = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" {port} \"{Folder}\" sa Secret1")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Blocks until the script writes its first output line, and only then sends requests.
            _process.StandardOutput.ReadLine();
            // host,port is how SQL Server connection values name a port.
            Server = "localhost," + port;
            // The database is sent empty because shop does not exist yet; execute wraps the result
            // -1 as [-1].
            Assert.Equal("[-1]", MsqlTests.Send(this, "execute", new JObject { ["Command"] = "CREATE DATABASE shop" }, ""));
            foreach (var table in new[]
            {
                "CREATE TABLE Customers (Id INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(50), Score FLOAT, Active BIT, Born DATETIME)",
                "CREATE TABLE Codes (Code NVARCHAR(10) PRIMARY KEY, Label NVARCHAR(50))",
                "CREATE TABLE Stock (Shop NVARCHAR(10), Item NVARCHAR(10), Qty INT)",
            })
                Assert.Equal("[-1]", MsqlTests.Send(this, "execute", new JObject { ["Command"] = table }));
        }

        public void Dispose()
        {
            // Ends the server process after every test in the class has run.
            _process.Kill();
        }
    }

    public class MsqlTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture _sql;

        public MsqlTests(SqlServerFixture sql)
        {
            _sql = sql;
        }

        /// <summary>
        /// Builds the same message a client would send. The database, password and server can be
        /// overridden to test failures and connection files.
        /// </summary>
        public static string Send(SqlServerFixture sql, string request, JObject parameters = null, string database = "shop", string password = "Secret1", string server = null)
        {
            var message = new JObject
            {
                ["ShortName"] = "test",
                ["RequestName"] = request,
                ["Credentials"] = new JObject { ["server"] = server ?? sql.Server, ["database"] = database, ["username"] = "sa", ["password"] = password },
                ["Parameters"] = parameters ?? new JObject(),
            };
            return new ApiMessageService().Send(message.ToString());
        }

        private string Send(string request, JObject parameters = null) => Send(_sql, request, parameters);

        /// <summary>
        /// select replies are JSON arrays of row objects, parsed here so tests can index rows and
        /// columns.
        /// </summary>
        private JArray Select(string query, string request = "select") => JArray.Parse(Send(request, new JObject { ["Query"] = query }));

        /// <summary>
        /// Comma-separated keys go under KeyNames and a single key under KeyName, so "Shop, Item"
        /// gives KeyNames.
        /// </summary>
        private static JObject Rows(string table, string keys, string data) =>
            new JObject { ["TableName"] = table, [keys.Contains(",") ? "KeyNames" : "KeyName"] = keys, ["Data"] = data };

        [Fact]
        public void Ping_AndUnknownRequestName()
        {
            var ping = JObject.Parse(Send("ping"));
            Assert.True((bool)ping["Result"]);
            Assert.Equal(Environment.MachineName, (string)ping["MachineName"]);
            // A name that contains no keyword gets the empty array.
            Assert.Equal("[]", Send("nonsense"));
        }

        [Fact]
        public void Authenticate_AndRawAuth()
        {
            Assert.True((bool)JObject.Parse(Send("authenticate"))["Result"]);
            // raw_auth sends the bool's text, so success reads True.
            Assert.Equal("True", Send("raw_auth"));
            var wrong = JObject.Parse(Send(_sql, "authenticate", password: "wrong"));
            Assert.Contains("Login failed for user 'sa'.", (string)wrong["Error"]);
            Assert.Contains("Login failed", (string)JObject.Parse(Send(_sql, "raw_auth", password: "wrong"))["Error"]);
            // A user name containing = and a password containing ; come back intact from the
            // connection string, so the repository escapes them.
            var parsed = new SqlConnectionStringBuilder(new AuthenticateRepository(_sql.Server, "shop", "sa=1", "Se;cret1").ConnString);
            Assert.Equal(new[] { "sa=1", "Se;cret1" }, new[] { parsed.UserID, parsed.Password });
        }

        [Fact]
        public void Credentials_CheckedOnEveryRequest()
        {
            var query = new JObject { ["Query"] = "SELECT 1 AS One" };
            Assert.True((bool)JObject.Parse(Send("authenticate"))["Result"]);
            // The wrong password makes a different cache key, so the entry cached by the call
            // above is not used and the login fails.
            Assert.Contains("Login failed", (string)JObject.Parse(Send(_sql, "select", query, password: "wrong"))["Error"]);
            // restart with a failed login returns the error, and the process keeps running.
            Assert.Contains("Login failed", (string)JObject.Parse(Send(_sql, "restart", password: "wrong"))["Error"]);

            var server = _sql.Server.Replace("localhost", "127.0.0.1");
            var answers = Enumerable.Range(0, 8).AsParallel().WithDegreeOfParallelism(8).Select(i => Send(_sql, "select", query, server: server)).ToList();
            Assert.All(answers, a => Assert.Equal(1, (int)JArray.Parse(a)[0]["One"]));
        }

        [Fact]
        public void Insert_WithAndWithoutAutoIncrement_ThenSelect()
        {
            var data = "[{\"Name\":\"Anna\",\"Score\":1.5,\"Active\":true,\"Born\":\"2020-01-31T13:05:00\"},{\"Id\":99,\"Name\":\"Olle\",\"Score\":null,\"Active\":false}]";
            var parameters = Rows("Customers", "Id", data);
            parameters["AutoIncrement"] = true;
            // With AutoIncrement on, the new ids come back as a JSON array. The check that they
            // are consecutive shows the Id 99 given for the second row is not kept.
            var ids = JArray.Parse(Send("insert", parameters)).Select(t => (long)t).ToList();
            Assert.Equal(2, ids.Count);
            Assert.Equal(ids[0] + 1, ids[1]);

            var rows = Select("SELECT * FROM Customers WHERE Id >= " + ids[0] + " ORDER BY Id");
            Assert.Equal("Anna", (string)rows[0]["Name"]);
            Assert.Equal(1.5m, (decimal)rows[0]["Score"]);
            Assert.True((bool)rows[0]["Active"]);
            // The DATETIME comes back as text with a space between date and time.
            Assert.StartsWith("2020-01-31 13:05:00", (string)rows[0]["Born"]);
            // A JSON null is stored as NULL and comes back as a JSON null.
            Assert.Equal(JTokenType.Null, rows[1]["Score"].Type);
            Assert.Equal(ids[1], (long)Select("SELECT Id FROM Customers WHERE Name = N'Olle'", "executeselect")[0]["Id"]);

            parameters = Rows("Codes", "Code", "[{\"Code\":\"A\",\"Label\":\"Alfa\"},{\"Code\":\"B\",\"Label\":\"Beta\"}]");
            parameters["AutoIncrement"] = false;
            Assert.Equal(new[] { "A", "B" }, JArray.Parse(Send("insert", parameters)).Select(t => (string)t));
            // Sending the same codes again breaks the primary key, and the server's error text
            // comes back under Error.
            Assert.Contains("UNIQUE", (string)JObject.Parse(Send("insert", parameters))["Error"]);
        }

        [Fact]
        public void InsertWithoutKey_Update_Execute_AndPostExec()
        {
            // insertwithoutkey replies with the inserted row count as bare text.
            Assert.Equal("3", Send("insertwithoutkey", Rows("Stock", "Shop", "[{\"Shop\":\"U\",\"Item\":\"x\",\"Qty\":1},{\"Shop\":\"U\",\"Item\":\"y\",\"Qty\":2},{\"Shop\":\"U\",\"Item\":\"z\",\"Qty\":3}]")));
            // One row keyed on Shop U sets Qty to 7 on all three U rows, so the count is 3 and the
            // sum checked below is 21.
            Assert.Equal("3", Send("update", Rows("Stock", "Shop", "[{\"Shop\":\"U\",\"Qty\":7}]")));
            Assert.Equal(21, (long)Select("SELECT SUM(Qty) AS Total FROM Stock WHERE Shop = 'U'")[0]["Total"]);
            // Two of the three rows are deleted, giving [2]; postexec then updates the one row
            // left, giving [1].
            Assert.Equal("[2]", Send("execute", new JObject { ["Command"] = "DELETE FROM Stock WHERE Shop = 'U' AND Item <> 'x'" }));
            Assert.Equal("[1]", Send("postexec", new JObject { ["Command"] = "UPDATE Stock SET Qty = 8 WHERE Shop = 'U'" }));
            Assert.Contains("no such table", (string)JObject.Parse(Send("execute", new JObject { ["Command"] = "DELETE FROM Missing" }))["Error"]);
        }

        [Fact]
        public void PostMerge_AndPostComplexMerge()
        {
            // The first merge inserts M. The second updates M and inserts N, so each reply counts
            // every row merged.
            Assert.Equal("1", Send("postmerge", Rows("Codes", "Code", "[{\"Code\":\"M\",\"Label\":\"first\"}]")));
            Assert.Equal("2", Send("postmerge", Rows("Codes", "Code", "[{\"Code\":\"M\",\"Label\":\"second\"},{\"Code\":\"N\",\"Label\":\"new\"}]")));
            Assert.Equal("second", (string)Select("SELECT Label FROM Codes WHERE Code = 'M'")[0]["Label"]);

            // Keys with and without a space after the comma both work. The second merge updates
            // C/y to 5 and adds D/y.
            Assert.Equal("2", Send("postcomplexmerge", Rows("Stock", "Shop, Item", "[{\"Shop\":\"C\",\"Item\":\"x\",\"Qty\":1},{\"Shop\":\"C\",\"Item\":\"y\",\"Qty\":2}]")));
            Assert.Equal("2", Send("postcomplexmerge", Rows("Stock", "Shop,Item", "[{\"Shop\":\"C\",\"Item\":\"y\",\"Qty\":5},{\"Shop\":\"D\",\"Item\":\"y\",\"Qty\":1}]")));
            var rows = Select("SELECT Shop, Item, Qty FROM Stock WHERE Shop IN ('C', 'D') ORDER BY Shop, Item");
            // Ordered by shop and item, the rows are C/x 1, C/y 5 and D/y 1.
            Assert.Equal(new long[] { 1, 5, 1 }, rows.Select(r => (long)r["Qty"]));
        }

        [Fact]
        public void Credentials_FromConnFileInsideStorageOnly()
        {
            var storage = Path.Combine(_sql.Folder, "storage") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(storage);
            File.WriteAllText(storage + "shop.json", new JObject { ["server"] = _sql.Server, ["database"] = "shop", ["username"] = "sa", ["password"] = "Secret1" }.ToString());
            // out.json exists one folder above storage, so the later refusal comes from the path
            // check and not from a missing file.
            File.WriteAllText(Path.Combine(_sql.Folder, "out.json"), "{}");
            // The storage path is static, so it is saved here and put back in finally for the
            // other tests.
            var saved = Globals.LocalStoragePath;
            Globals.LocalStoragePath = storage;
            try
            {
                // The request's password is empty and the file supplies the real credentials, so
                // the login succeeds.
                Assert.True((bool)JObject.Parse(Send(_sql, "authenticate", server: "connfile_shop", password: ""))["Result"]);
                // ../out would resolve to out.json in the parent folder, which ConnFilePath
                // refuses.
                Assert.Contains("outside the storage folder", (string)JObject.Parse(Send(_sql, "authenticate", server: "connfile_../out"))["Error"]);
            }
            finally
            {
                Globals.LocalStoragePath = saved;
            }
        }

        [Fact]
        public void Requests_LoggedWhenLogIsOn()
        {
            var query = "SELECT 'logged " + Guid.NewGuid() + "' AS Text";
            Globals.Log = true;
            try
            {
                Select(query);
            }
            finally
            {
                // Logging is turned off again even if the select throws.
                Globals.Log = false;
            }
            var log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DaltaFen", "log", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            // Characters 8 to 50 of the query are the word logged, a space and the guid, which
            // only this run's log entry can hold.
            Assert.Contains(query.Substring(8, 43), File.ReadAllText(log));
        }

        [Fact]
        public void DatabaseRepository_Listings()
        {
            var repository = new DatabaseRepository(new AuthenticateRepository(_sql.Server, "shop", "sa", "Secret1"));
            var databases = repository.SelectAllNonSystemDatabases();
            // shop is the only non-system database on the fresh server.
            Assert.Equal(new[] { "shop" }, databases.Select(d => (string)d["name"]));
            Assert.False((bool)databases[0]["is_distributor"]);
            // The default dbo schema is among the schemas listed.
            Assert.Contains("dbo", repository.SelectAllSchemasInDatabase().Select(s => (string)s["name"]));
        }
    }
}
