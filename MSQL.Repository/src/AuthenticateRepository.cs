/*
 * Builds a SQL Server connection string from server, database, login and password, then lets a
 * caller check those credentials by opening a connection. The constructor sets ConnString once;
 * Authenticate and other readers of ConnString use it as built, and setting Server, User or the
 * other properties later does not rebuild it.
 */
using System;
using System.Data.SqlClient;

namespace MSQL.Repository
{
    [Serializable]
    public class AuthenticateRepository
    {
        public string Server { get; set; }
        public string Database { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string ConnString { get; set; }

        /// <summary>
        /// Both templates keep the literal "Connection Timeout=60", which the timeout step in the
        /// constructor replaces by text.
        /// </summary>
        private string _connStringTemplate = "Server={0};Database={1};User Id={2};Password={3};Connection Timeout=60;MultipleActiveResultSets=True";
        private string _connStringServerOnlyTemplate = "Server={0};User Id={1};Password={2};Connection Timeout=60;MultipleActiveResultSets=True";

        public AuthenticateRepository(string server, string db, string user, string password, bool encrypt = false, int timeout = 60)
        {
            Server = server;
            Database = db;
            User = user;
            Password = password;
            // A null or empty db picks the server-only template, so the connection opens in the
            // login's default database.
            if(string.IsNullOrEmpty(db))
            {
                ConnString = string.Format(_connStringServerOnlyTemplate, Quote(Server), Quote(User), Quote(Password));
            }
            else
            {
                ConnString = string.Format(_connStringTemplate, Quote(Server), Quote(Database), Quote(User), Quote(Password));
            }
            if(encrypt)
            {
                ConnString += ";Encrypt=yes;";
            }
            if(timeout != 60)
            {
                // For timeout 30 the text becomes "Connection Timeout=30"; the default 60 leaves
                // the string untouched.
                ConnString = ConnString.Replace("Connection Timeout=60", string.Format("Connection Timeout={0}", timeout));
            }
        }

        /// <summary>
        /// Puts a value in double quotes, with any double quote in it doubled, so that a ";" or
        /// "=" in it stays part of the value.
        /// </summary>
        private static string Quote(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "\"\"") + "\"";
        }

        public bool Authenticate()
        {
            var valid = false;
            using (var cn = new SqlConnection(ConnString))
            {
                // Open throws when the server can't be reached or the login is refused, so that
                // case leaves by exception rather than as a false result.
                cn.Open();
                if (cn.State == System.Data.ConnectionState.Open)
                {
                    valid = true;
                }
                cn.Close();
            }
            return valid;
        }
    }
}
