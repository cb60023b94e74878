/*
 * Runs a SQL query over the connection string held by a shared AuthenticateRepository and turns
 * the result set into a JArray with one JObject per row, keyed by column name. Both methods follow
 * the same path: substitute a catalog query when none is given, open a fresh connection, read
 * every row, convert each column by its .NET field type, then close the reader and connection. No
 * connection or reader is kept between calls.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Data.SqlClient;
using TorbeVan.DataConversionHelpers;

namespace MSQL.Repository
{
    public class DatabaseRepository
    {
        /// <summary>
        /// Only ConnString is read from this object, so it must be fully constructed before either
        /// query method runs.
        /// </summary>
        private AuthenticateRepository _auth { get; set; }

        public DatabaseRepository(AuthenticateRepository auth)
        {
            _auth = auth;
        }

        /// <summary>
        /// An empty query means the built-in database list; any other text is run as given, and its
        /// rows are converted the same way.
        /// </summary>
        public JArray SelectAllNonSystemDatabases(string query = "")
        {
            if (query == "")
            {
                // The CASE forces 1 for the four system databases and otherwise uses
                // is_distributor, so 'msdb' gives 1 and is dropped, while a user database with
                // is_distributor 0 gives 0 and is kept.
                query =
                    "SELECT * FROM master.sys.databases WHERE Cast(CASE WHEN name IN('master', 'model', 'msdb', 'tempdb') THEN 1 ELSE is_distributor END As bit) = 0";
            }
            var returnObject = new JArray();
            // Each call opens its own connection from the stored string, so the results reflect
            // the server at call time.
            using (var cn = new SqlConnection(_auth.ConnString))
            {
                cn.Open();
                using (cn)
                {

                    var command = new SqlCommand(query, cn);
                    var dr = command.ExecuteReader();

                    // When the query returns no rows the array stays empty and only a console line
                    // is written.
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            // Each row gets a new object whose property names come from the column
                            // names, so two columns with the same name leave only the later value.
                            var returnObjectItem = new JObject();
                            for (var i = 0; i < dr.FieldCount; i++)
                            {
                                var type = dr.GetFieldType(i);
                                // The null check comes first because the typed getters below throw
                                // on a database null; such columns become JSON null.
                                if (dr.IsDBNull(i))
                                {
                                    returnObjectItem[dr.GetName(i)] = null;
                                }
                                else if (dr[i] == null)
                                {
                                    returnObjectItem[dr.GetName(i)] = null;
                                }
                                else if (type == typeof(Guid))
                                {
                                    returnObjectItem[dr.GetName(i)] = dr.GetGuid(i).ToString();
                                }
                                else if (type == typeof(string))
                                {
                                    returnObjectItem[dr.GetName(i)] = dr.GetString(i);
                                }
                                else if (type == typeof(double))
                                {
                                    // Doubles are cast to decimal, which throws OverflowException
                                    // for values beyond decimal's range or for NaN and infinity.
                                    returnObjectItem[dr.GetName(i)] = (decimal)dr.GetDouble(i);
                                }
                                else if (type == typeof(decimal))
                                {
                                    returnObjectItem[dr.GetName(i)] = dr.GetDecimal(i);
                                }
                                else if (type == typeof(Int16))
                                {
                                    returnObjectItem[dr.GetName(i)] = dr.GetInt16(i);
                                }
                                else if (type == typeof(Int32))
                                {
                                    returnObjectItem[dr.GetName(i)] = dr.GetInt32(i);
                                }
                                else if (type == typeof(Int64))
                                {
                                    returnObjectItem[dr.GetName(i)] = dr.GetInt64(i);
                                }
                                else if (type == typeof(DateTime))
                                {
                                    // Dates are turned into text by WebDateTimeHelper.DateString
                                    // rather than stored as JSON dates.
                                    returnObjectItem[dr.GetName(i)] = WebDateTimeHelper.DateString(dr.GetDateTime(i));
                                }
                                else if (type == typeof(DateTime?))
                                {
                                    returnObjectItem[dr.GetName(i)] = WebDateTimeHelper.DateString(dr.GetDateTime(i));
                                }
                                else if (type == typeof(bool))
                                {
                                    // A column whose type matches none of these branches, such as
                                    // a byte or byte array column, adds no property to the row
                                    // object.
                                    returnObjectItem[dr.GetName(i)] = dr.GetBoolean(i);
                                }
                            }
                            returnObject.Add(returnObjectItem);
                        }
                    }
                    else
                    {
                        // The empty result is reported on the console only; the caller still gets
                        // an empty array.
                        Console.WriteLine("No rows found.");
                    }
                    // The reader is closed before the connection so the connection can be released
                    // cleanly.
                    dr.Close();
                }
                cn.Close();
            }
            return returnObject;
        }

        /// <summary>
        /// sys.schemas is read from the connection's current database, which is the Database given
        /// to AuthenticateRepository or the login's default when none was given.
        /// </summary>
        public JArray SelectAllSchemasInDatabase(string query = "")
        {
            // An empty query falls back to every schema row; other text runs unchanged.
            if (query == "")
            {
                query =
                    "SELECT * FROM sys.schemas";
            }
            var returnObject = new JArray();
            using (var cn = new SqlConnection(_auth.ConnString))
            {
                cn.Open();
                using (cn)
                {

                    var command = new SqlCommand(query, cn);
                    var dr = command.ExecuteReader();

                    // The row loop matches SelectAllNonSystemDatabases exactly, so a change to the
                    // type mapping there needs the same change here.
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            var returnObjectItem = new JObject();
                            for (var i = 0; i < dr.FieldCount; i++)
                            {
                                var type = dr.GetFieldType(i);
                                // Database nulls are caught before any typed getter runs, because
                                // those getters throw on null.
                                if (dr.IsDBNull(i))
                                {
                                    returnObjectItem[dr.GetName(i)] = null;
                                }
                                else if (dr[i] == null)
                                {
                                    returnObjectItem[dr.GetName(i)] = null;
                                }
                                else if (type == typeof(Guid))
                                {
                                    returnObjectItem[dr.GetName(i)] = dr.GetGuid(i).ToString();
                                }
                                else if (type == typeof(string))
                                {
                                    returnObjectItem[dr.GetName(i)] = dr.GetString(i);
                                }
                                else if (type == typeof(double))
                                {
                                    // The double to decimal cast throws for NaN, infinity or
                                    // values outside decimal's range.
                                    returnObjectItem[dr.GetName(i)] = (decimal)dr.GetDouble(i);
                                }
                                else if (type == typeof(decimal))
                                {
                                    returnObjectItem[dr.GetName(i)] = dr.GetDecimal(i);
                                }
                                else if (type == typeof(Int16))
                                {
                                    returnObjectItem[dr.GetName(i)] = dr.GetInt16(i);
                                }
                                else if (type == typeof(Int32))
                                {
                                    returnObjectItem[dr.GetName(i)] = dr.GetInt32(i);
                                }
                                else if (type == typeof(Int64))
                                {
                                    returnObjectItem[dr.GetName(i)] = dr.GetInt64(i);
                                }
                                else if (type == typeof(DateTime))
                                {
                                    returnObjectItem[dr.GetName(i)] = WebDateTimeHelper.DateString(dr.GetDateTime(i));
                                }
                                else if (type == typeof(DateTime?))
                                {
                                    returnObjectItem[dr.GetName(i)] = WebDateTimeHelper.DateString(dr.GetDateTime(i));
                                }
                                else if (type == typeof(bool))
                                {
                                    // Columns of types not listed above are left out of the row
                                    // object.
                                    returnObjectItem[dr.GetName(i)] = dr.GetBoolean(i);
                                }
                            }
                            returnObject.Add(returnObjectItem);
                        }
                    }
                    else
                    {
                        // No rows gives a console line and an empty array, not an error.
                        Console.WriteLine("No rows found.");
                    }
                    dr.Close();
                }
                cn.Close();
            }
            // The array holds one object per row read, in reader order.
            return returnObject;
        }
    }
}
