using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MSQL.Repository
{
    /// <summary>
    /// Reads and writes rows of the tables of the database that the AuthenticateRepository's
    /// connection string opens. The values in data become parameters; table and column names are
    /// put in brackets.
    /// </summary>
    public class TableRepository
    {
        private AuthenticateRepository _auth { get; set; }

        public TableRepository(AuthenticateRepository auth)
        {
            _auth = auth;
        }

        /// <summary>
        /// Runs the query as given, with DatabaseRepository's mapping of each row to a JObject.
        /// </summary>
        public JArray Select(string query)
        {
            return new DatabaseRepository(_auth).SelectAllNonSystemDatabases(query);
        }

        /// <summary>
        /// Runs the command as given and returns the number of rows affected.
        /// </summary>
        public int Execute(string command)
        {
            using (var cn = Open())
            {
                return new SqlCommand(command, cn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts each object and returns the key values in data's order. With isAutoIncrement
        /// the key is left out and the identity that the database gave the row is read back.
        /// </summary>
        public JArray Insert(string keyName, string tableName, JArray data, bool isAutoIncrement)
        {
            var keys = new JArray();
            using (var cn = Open())
            {
                foreach (JObject item in data)
                {
                    if (isAutoIncrement)
                    {
                        var columns = item.Properties().Where(p => p.Name != keyName).ToList();
                        keys.Add(Convert.ToInt64(InsertCommand(cn, tableName, columns, "; SELECT SCOPE_IDENTITY()").ExecuteScalar()));
                    }
                    else
                    {
                        InsertCommand(cn, tableName, item.Properties().ToList()).ExecuteNonQuery();
                        keys.Add(item[keyName]);
                    }
                }
            }
            return keys;
        }

        /// <summary>
        /// Inserts each object with all its properties and returns the number of rows inserted.
        /// </summary>
        public int InsertWithoutKey(string tableName, JArray data)
        {
            var count = 0;
            using (var cn = Open())
            {
                foreach (JObject item in data)
                {
                    count += InsertCommand(cn, tableName, item.Properties().ToList()).ExecuteNonQuery();
                }
            }
            return count;
        }

        /// <summary>
        /// Sets each object's other properties on the row whose keyName column holds its key
        /// value; returns the number of rows updated.
        /// </summary>
        public int Update(string keyName, string tableName, JArray data)
        {
            var count = 0;
            using (var cn = Open())
            {
                foreach (JObject item in data)
                {
                    count += UpdateCommand(cn, tableName, new[] { keyName }, item).ExecuteNonQuery();
                }
            }
            return count;
        }

        /// <summary>
        /// Parameters hold TableName, KeyName and Data (a JSON array as text). Each object updates
        /// the row with its key, or is inserted when no row has it. Returns the rows affected.
        /// </summary>
        public int ExecuteMerge(JObject parameters)
        {
            return Merge((string)parameters["TableName"], new[] { (string)parameters["KeyName"] }, JArray.Parse((string)parameters["Data"]));
        }

        /// <summary>
        /// As ExecuteMerge, with the rows matched on the columns listed in KeyNames, separated by
        /// commas.
        /// </summary>
        public int ExecuteComplexMerge(JObject parameters)
        {
            var keyNames = ((string)parameters["KeyNames"]).Split(',').Select(k => k.Trim()).ToArray();
            return Merge((string)parameters["TableName"], keyNames, JArray.Parse((string)parameters["Data"]));
        }

        private int Merge(string tableName, string[] keyNames, JArray data)
        {
            var count = 0;
            using (var cn = Open())
            {
                foreach (JObject item in data)
                {
                    var updated = UpdateCommand(cn, tableName, keyNames, item).ExecuteNonQuery();
                    count += updated > 0 ? updated : InsertCommand(cn, tableName, item.Properties().ToList()).ExecuteNonQuery();
                }
            }
            return count;
        }

        private SqlConnection Open()
        {
            var cn = new SqlConnection(_auth.ConnString);
            cn.Open();
            return cn;
        }

        private static SqlCommand InsertCommand(SqlConnection cn, string tableName, List<JProperty> columns, string tail = "")
        {
            var command = new SqlCommand($"INSERT INTO [{tableName}] ({string.Join(", ", columns.Select(c => $"[{c.Name}]"))}) VALUES ({string.Join(", ", columns.Select((c, i) => "@p" + i))}){tail}", cn);
            AddParameters(command, "@p", columns);
            return command;
        }

        private static SqlCommand UpdateCommand(SqlConnection cn, string tableName, string[] keyNames, JObject item)
        {
            var columns = item.Properties().Where(p => !keyNames.Contains(p.Name)).ToList();
            var keys = keyNames.Select(k => item.Property(k)).ToList();
            var command = new SqlCommand($"UPDATE [{tableName}] SET {string.Join(", ", columns.Select((c, i) => $"[{c.Name}] = @p{i}"))} WHERE {string.Join(" AND ", keys.Select((k, i) => $"[{k.Name}] = @k{i}"))}", cn);
            AddParameters(command, "@p", columns);
            AddParameters(command, "@k", keys);
            return command;
        }

        private static void AddParameters(SqlCommand command, string prefix, List<JProperty> properties)
        {
            for (var i = 0; i < properties.Count; i++)
            {
                var value = properties[i].Value;
                command.Parameters.AddWithValue(prefix + i, value is JValue v ? v.Value ?? DBNull.Value : value.ToString(Formatting.None));
            }
        }
    }
}
