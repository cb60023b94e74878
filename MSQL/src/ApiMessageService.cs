/*
 * Runs JSON request messages against SQL Server through the repository classes and answers each
 * one with text. Send reads the message and hands its request name, credentials and parameters to
 * MSQLRequests. MSQLRequests picks a branch by testing, in a fixed order, whether the lower-cased
 * name contains a keyword. Authenticated repositories are cached in a static dictionary keyed by
 * the joined credentials, so calls that use the same credentials share one repository across
 * service instances. A reply is the repository's JSON, a JSON object with an Error member when
 * anything throws, or [] when no keyword matches.
 */
using CloudConnectorBase.Abstract;
using CloudConnectorBase.Logger;
using MSQL.Repository;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;

namespace MSQL
{
    /// <summary>
    /// PerCall creates a new instance for every request, and Multiple lets requests run side by
    /// side, so state that must outlive a call is kept in a static concurrent dictionary rather
    /// than in instance fields.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, MaxItemsInObjectGraph = int.MaxValue)]
    public class ApiMessageService : IApiMessageService
    {
        #region global properties
        /// <summary>
        /// Maps server/database/username/password to an authenticated repository. It is shared by
        /// every instance and thread in the process. An entry is removed only just before it is
        /// replaced, so the cache lasts as long as the process.
        /// </summary>
        private static ConcurrentDictionary<string, AuthenticateRepository> _auth;
        #endregion

        #region ctor
        public ApiMessageService()
        {
            // Created by the first instance; every later instance finds it already set and keeps
            // it.
            if (_auth == null) _auth = new ConcurrentDictionary<string, AuthenticateRepository>();
        }

        #endregion

        /// <summary>
        /// Only MSQLRequests catches exceptions, so text that is not JSON makes JObject.Parse throw
        /// straight out of Send. A missing member reads as null, while a Credentials or Parameters
        /// value that is present but not an object makes its cast throw.
        /// </summary>
        public string Send(string mesg)
        {
            var jo = JObject.Parse(mesg);

            var shortName = (string)jo["ShortName"];
            var requestName = (string)jo["RequestName"];
            var creds = (JObject)jo["Credentials"];
            var parameters = (JObject)jo["Parameters"];
            // Restart is handled here because MSQLRequests has no restart branch and would answer
            // [].
            if (requestName == "restart")
            {
                // Only a caller whose credentials authenticate may restart the service.
                var check = MSQLRequests("authenticate", creds, parameters);
                // The authenticate reply is either {"Result": bool} or {"Error": ...}. An error
                // object has no Result, so the null-conditional gives null, and both null and
                // false send that reply back unchanged without restarting.
                if (JObject.Parse(check)["Result"]?.Value<bool>() != true) return check;
                // Ends the whole process, along with the credential cache and any requests still
                // in flight.
                restart();
                return "";
            }
            return MSQLRequests(requestName, creds, parameters);

        }
        /// <summary>
        /// Matching uses Contains, so the order of the if blocks decides where a name lands:
        /// insertwithoutkey is tested before insert because it also contains insert. Most branches
        /// follow one pattern: reuse or create the cached repository, wrap it in a TableRepository,
        /// run one call and return its text, and log the reply only when Globals.Log is set.
        /// </summary>
        public string MSQLRequests(string requestName, JObject creds, JObject parameters)
        {
            try
            {
                if (Globals.Log) DirectoryLogger.Log("Request Received ", "Request: " + requestName);
                // Ping needs no credentials, so it is answered before they are read. A null
                // request name throws at this ToLower and ends in the outer catch.
                if (requestName.ToLower() == "ping")
                {
                    try
                    {
                        var mesg = new JObject
                        {
                            ["Result"] = true,
                            ["MachineName"] = Environment.MachineName
                        }.ToString();

                        return mesg;
                    }
                    catch(Exception ex)
                    {
                        // Builds the Error reply that every branch uses: the serialized exception
                        // is both written to the log and sent back.
                        var serializedMesg = TorbeVan.DataConversionHelpers.JsonSerializerHelper.Serialize(ex);
                        DirectoryLogger.Log("Exception at Ping ", serializedMesg);
                        return new JObject
                        {
                            ["Error"] = serializedMesg
                        }.ToString();
                    }
                }
                // A missing server becomes empty so the ToLower below cannot throw. If the
                // Credentials object itself is missing, reading it throws here and the outer catch
                // answers. The other three values may stay null.
                var server = (string)creds["server"] ?? "";
                var database = (string)creds["database"];
                var username = (string)creds["username"];
                var password = (string)creds["password"];
                // The cache key comes from the request's own values, before any connection file is
                // read. For example, server localhost,1433, database shop, user sa and password p
                // give localhost,1433/shop/sa/p. Because the password is part of the key, a wrong
                // password never matches an entry cached under the right one.
                var connstr = server + '/' + database + '/' + username + '/' + password;

                // A server value containing connfile_ names a JSON file in the storage folder
                // whose four values replace everything the request sent. For example,
                // connfile_shop reads shop.json from Globals.LocalStoragePath. Any read, parse or
                // path error ends the request with an Error reply.
                if (server.ToLower().Contains("connfile_"))
                {
                    try
                    {
                        var connFileName = server.Replace("connfile_", "");
                        // ConnFilePath throws when the name resolves outside the storage folder,
                        // and the catch below turns that into the Error reply.
                        var connFileText = System.IO.File.ReadAllText(ConnFilePath(connFileName));
                        var connFile = JObject.Parse(connFileText);
                        server = (string)connFile["server"];
                        database = (string)connFile["database"];
                        username = (string)connFile["username"];
                        password = (string)connFile["password"];
                    }
                    catch (Exception ex)
                    {
                        var serializedMesg = TorbeVan.DataConversionHelpers.JsonSerializerHelper.Serialize(ex);
                        DirectoryLogger.Log("Exception at Read Conn string from file ", serializedMesg);
                        return new JObject
                        {
                            ["Error"] = serializedMesg
                        }.ToString();
                    }
                }
                // raw_auth and authenticate both replace the cached repository for this key with a
                // freshly authenticated one. raw_auth sends the result's bare text, for example
                // True, while authenticate wraps it as {"Result": ...}.
                if (requestName.ToLower().Contains("raw_auth"))
                {
                    try
                    {
                        // The old entry is dropped first, so if Authenticate throws no entry
                        // remains for this key; a new one is stored only after Authenticate
                        // returns.
                        if (_auth.ContainsKey(connstr)) _auth.TryRemove(connstr, out _);
                        var instance = new AuthenticateRepository(server, database, username, password, false, 60);
                        var result = instance.Authenticate();
                        _auth[connstr] = instance;
                        return result.ToString();
                    }
                    catch (Exception ex)
                    {
                        var serializedMesg = TorbeVan.DataConversionHelpers.JsonSerializerHelper.Serialize(ex);
                        DirectoryLogger.Log("Exception at raw_auth ", serializedMesg);
                        return new JObject
                        {
                            ["Error"] = serializedMesg
                        }.ToString();
                    }
                }
                // Send also reaches this branch for restart and reads the Result member built
                // here.
                if (requestName.ToLower().Contains("authenticate"))
                {
                    try
                    {
                        if (_auth.ContainsKey(connstr)) _auth.TryRemove(connstr, out _);
                        var instance = new AuthenticateRepository(server, database, username, password, false, 60);
                        var result = instance.Authenticate();
                        _auth[connstr] = instance;
                        var response = new JObject();
                        response["Result"] = result;
                        if (Globals.Log) DirectoryLogger.Log("Request Received ", "Request: " + requestName + "\n\n" + response.ToString());
                        return response.ToString();
                    }
                    catch (Exception ex)
                    {
                        var serializedMesg = TorbeVan.DataConversionHelpers.JsonSerializerHelper.Serialize(ex);
                        DirectoryLogger.Log("Exception at Authenticate ", serializedMesg);
                        return new JObject
                        {
                            ["Error"] = serializedMesg
                        }.ToString();

                    }
                }
               
                // Reached by any name containing select. A repository is created and cached only
                // when none exists for this key; an existing entry is used without logging in
                // again. A missing Parameters object throws at the Query read and ends in the
                // catch.
                if (requestName.ToLower().Contains("select"))
                {
                    try
                    {
                        // Concurrent first requests with the same key can all pass this check and
                        // each authenticate. The indexer set then overwrites, and each request
                        // uses whichever entry is stored when it builds its TableRepository.
                        if (!_auth.ContainsKey(connstr))
                        {
                            var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                            auth.Authenticate();
                            _auth[connstr] = auth;
                        }
                        var query = (string)parameters["Query"];
                        var data = new TableRepository(_auth[connstr]).Select(query).ToString();
                        if (Globals.Log) DirectoryLogger.Log("Request Received ", "Request: " + requestName + "\n\n" + data);
                        return data;

                    }
                    catch (Exception ex)
                    {
                        // On any failure the entry for this key is replaced with a newly
                        // authenticated repository before the error is returned. If that login
                        // throws too, as it does with a wrong password, the exception leaves this
                        // catch and the outer catch builds the Error reply instead.
                        var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                        auth.Authenticate();
                        _auth[connstr] = auth;
                        var serializedMesg = TorbeVan.DataConversionHelpers.JsonSerializerHelper.Serialize(ex);
                        DirectoryLogger.Log("Exception at Select ", serializedMesg);
                        return new JObject
                        {
                            ["Error"] = serializedMesg
                        }.ToString();
                    }
                }
                if (requestName.ToLower().Contains("executeselect"))
                {
                    try
                    {
                        if (!_auth.ContainsKey(connstr))
                        {
                            var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                            auth.Authenticate();
                            _auth[connstr] = auth;
                        }
                        var query = (string)parameters["Query"];
                        var data = new TableRepository(_auth[connstr]).Select(query).ToString();
                        if (Globals.Log) DirectoryLogger.Log("Request Received ", "Request: " + requestName + "\n\n" + data);
                        return data;
                    }
                    catch (Exception ex)
                    {
                        var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                        auth.Authenticate();
                        _auth[connstr] = auth;
                        var serializedMesg = TorbeVan.DataConversionHelpers.JsonSerializerHelper.Serialize(ex);
                        DirectoryLogger.Log("Exception at PostCommand", serializedMesg);
                        return new JObject
                        {
                            ["Error"] = serializedMesg
                        }.ToString();
                    }
                }

                
                // Data arrives as a JSON array inside a string, so it is parsed a second time
                // here. The reply is the repository's result as text, for example 3 after three
                // rows.
                if (requestName.ToLower().Contains("insertwithoutkey"))
                {
                    try
                    {
                        if (!_auth.ContainsKey(connstr))
                        {
                            var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                            auth.Authenticate();
                            _auth[connstr] = auth;
                        }
                        // A missing Data member gives a null string, which JArray.Parse rejects,
                        // so the request ends in the catch.
                        var data = JArray.Parse((string)parameters["Data"]);
                        var tableName = (string)parameters["TableName"];
                        var mesg = new TableRepository(_auth[connstr]).InsertWithoutKey(tableName, data).ToString();
                        if (Globals.Log) DirectoryLogger.Log("Request Received ", "Request: " + requestName + "\n\n" + mesg);
                        return mesg;
                    }
                    catch (Exception ex)
                    {
                        var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                        auth.Authenticate();
                        _auth[connstr] = auth;
                        var serializedMesg = TorbeVan.DataConversionHelpers.JsonSerializerHelper.Serialize(ex);
                        DirectoryLogger.Log("Exception at Insert ", serializedMesg);
                        return new JObject
                        {
                            ["Error"] = serializedMesg
                        }.ToString();
                    }
                }
                // Needs KeyName, TableName, Data and AutoIncrement. The explicit bool cast throws
                // when AutoIncrement is missing or null, which ends in the catch below.
                if (requestName.ToLower().Contains("insert"))
                {
                    try
                    {
                        if (!_auth.ContainsKey(connstr))
                        {
                            var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                            auth.Authenticate();
                            _auth[connstr] = auth;
                        }
                        var data = JArray.Parse((string)parameters["Data"]);
                        var keyName = (string)parameters["KeyName"];
                        var tableName = (string)parameters["TableName"];
                        var isAutoIncrement = (bool)parameters["AutoIncrement"];
                        var mesg = new TableRepository(_auth[connstr]).Insert(keyName, tableName, data, isAutoIncrement).ToString();
                        if (Globals.Log) DirectoryLogger.Log("Request Received ", "Request: " + requestName + "\n\n" + mesg);
                        return mesg;
                    }
                    catch (Exception ex)
                    {
                        var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                        auth.Authenticate();
                        _auth[connstr] = auth;
                        var serializedMesg = TorbeVan.DataConversionHelpers.JsonSerializerHelper.Serialize(ex);
                        DirectoryLogger.Log("Exception at Insert ", serializedMesg);
                        return new JObject
                        {
                            ["Error"] = serializedMesg
                        }.ToString();
                    }

                }
                // Changes the rows of TableName that match KeyName, using the rows given in Data;
                // the reply is the repository's result as text.
                if (requestName.ToLower().Contains("update"))
                {
                    try
                    {
                        if (!_auth.ContainsKey(connstr))
                        {
                            var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                            auth.Authenticate();
                            _auth[connstr] = auth;
                        }
                        var data = JArray.Parse((string)parameters["Data"]);
                        var keyName = (string)parameters["KeyName"];
                        var tableName = (string)parameters["TableName"];
                        var mesg = new TableRepository(_auth[connstr]).Update(keyName, tableName, data).ToString();
                        if (Globals.Log) DirectoryLogger.Log("Request Received ", "Request: " + requestName + "\n\n" + mesg);
                        return mesg;
                    }
                    catch (Exception ex)
                    {
                        var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                        auth.Authenticate();
                        _auth[connstr] = auth;
                        var serializedMesg = TorbeVan.DataConversionHelpers.JsonSerializerHelper.Serialize(ex);
                        DirectoryLogger.Log("Exception at Insert ", serializedMesg);
                        return new JObject
                        {
                            ["Error"] = serializedMesg
                        }.ToString();
                    }
                }
                // Runs parameters.Command through Execute, like the execute branch, and wraps the
                // result in brackets, so 2 is sent as [2] and -1 as [-1].
                if (requestName.ToLower().Contains("postexec"))
                {
                    try
                    {
                        if (!_auth.ContainsKey(connstr))
                        {
                            var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                            auth.Authenticate();
                            _auth[connstr] = auth;
                        }
                        var query = (string)parameters["Command"];
                        var mesg = new TableRepository(_auth[connstr]).Execute(query).ToString();
                        if (Globals.Log) DirectoryLogger.Log("Request Received ", "Request: " + requestName + "\n\n" + mesg);
                        return "[" + mesg + "]";

                    }
                    catch (Exception ex)
                    {
                        var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                        auth.Authenticate();
                        _auth[connstr] = auth;
                        var serializedMesg = TorbeVan.DataConversionHelpers.JsonSerializerHelper.Serialize(ex);
                        DirectoryLogger.Log("Exception at PostCommand", serializedMesg);
                        return new JObject
                        {
                            ["Error"] = serializedMesg
                        }.ToString();
                    }
                }
                // Hands the whole parameters object to ExecuteMerge instead of reading single
                // members here.
                if (requestName.ToLower().Contains("postmerge"))
                {
                    try
                    {
                        if (!_auth.ContainsKey(connstr))
                        {
                            var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                            auth.Authenticate();
                            _auth[connstr] = auth;
                        }
                        var mesg = new TableRepository(_auth[connstr]).ExecuteMerge(parameters).ToString();
                        if (Globals.Log) DirectoryLogger.Log("Request Received ", "Request: " + requestName + "\n\n" + mesg);
                        return mesg;

                    }
                    catch (Exception ex)
                    {
                        var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                        auth.Authenticate();
                        _auth[connstr] = auth;
                        var serializedMesg = TorbeVan.DataConversionHelpers.JsonSerializerHelper.Serialize(ex);
                        DirectoryLogger.Log("Exception at PostMerge", serializedMesg);
                        return new JObject
                        {
                            ["Error"] = serializedMesg
                        }.ToString();
                    }
                }
                // postcomplexmerge does not contain the text postmerge, so the branch above does
                // not take it; its parameters go whole to ExecuteComplexMerge.
                if (requestName.ToLower().Contains("postcomplexmerge"))
                {
                    try
                    {
                        if (!_auth.ContainsKey(connstr))
                        {
                            var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                            auth.Authenticate();
                            _auth[connstr] = auth;
                        }
                        var mesg = new TableRepository(_auth[connstr]).ExecuteComplexMerge(parameters).ToString();
                        if (Globals.Log) DirectoryLogger.Log("Request Received ", "Request: " + requestName + "\n\n" + mesg);
                        return mesg;

                    }
                    catch (Exception ex)
                    {
                        var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                        auth.Authenticate();
                        _auth[connstr] = auth;
                        var serializedMesg = TorbeVan.DataConversionHelpers.JsonSerializerHelper.Serialize(ex);
                        DirectoryLogger.Log("Exception at PostComplexMerge", serializedMesg);
                        return new JObject
                        {
                            ["Error"] = serializedMesg
                        }.ToString();
                    }
                }
                // Tested last, so it runs only for names that contain none of the earlier
                // keywords.
                if (requestName.ToLower().Contains("execute"))
                {
                    try
                    {
                        if (!_auth.ContainsKey(connstr))
                        {
                            var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                            auth.Authenticate();
                            _auth[connstr] = auth;
                        }
                        var query = (string)parameters["Command"];
                        var mesg = new TableRepository(_auth[connstr]).Execute(query).ToString();
                        if (Globals.Log) DirectoryLogger.Log("Request Received ", "Request: " + requestName + "\n\n" + mesg);
                        return "[" + mesg + "]";

                    }
                    catch (Exception ex)
                    {
                        var auth = new AuthenticateRepository(server, database, username, password, false, 60);
                        auth.Authenticate();
                        _auth[connstr] = auth;
                        var serializedMesg = TorbeVan.DataConversionHelpers.JsonSerializerHelper.Serialize(ex);
                        DirectoryLogger.Log("Exception at Execute ", serializedMesg);
                        return new JObject
                        {
                            ["Error"] = serializedMesg
                        }.ToString();
                    }
                }

            }
            catch(Exception ex)
            {
                // Handles what no branch catches, such as a null request name, missing
                // Credentials, or a second failed login inside a branch's catch. It logs the plain
                // exception text and the serialized form, but the reply carries only the
                // serialized form.
                DirectoryLogger.Log("Request Error ", "Request: " + requestName + "\n\n" + ex.ToString());
                var serializedMesg = TorbeVan.DataConversionHelpers.JsonSerializerHelper.Serialize(ex);
                DirectoryLogger.Log("Exception at MSQLRequests ", serializedMesg);
                return new JObject
                {
                    ["Error"] = serializedMesg
                }.ToString();
            }

            // No keyword matched, which also covers restart when it is passed to this method
            // directly.
            return "[]";
        }
        /// <summary>
        /// Ends the process with exit code 1. Send calls it only after the authenticate check has
        /// succeeded.
        /// </summary>
        public void restart()
        {
            System.Environment.Exit(1);
        }

        /// <summary>
        /// Builds the path of a connection file and refuses any path that resolves outside the
        /// storage folder. An empty setting falls back to the current directory, and the file path
        /// is then relative to that directory too. For example, with storage C:\data\ the name shop
        /// gives C:\data\shop.json and passes, while ../out resolves to C:\out.json, which does not
        /// start with C:\data\, so the method throws.
        /// </summary>
        private static string ConnFilePath(string name)
        {
            var basePath = Globals.LocalStoragePath ?? "";
            var sep = System.IO.Path.DirectorySeparatorChar.ToString();
            var root = System.IO.Path.GetFullPath(basePath == "" ? "." : basePath);
            if (!root.EndsWith(sep) && (basePath == "" || basePath.EndsWith(sep) || basePath.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString())))
                root += sep;
            // GetFullPath collapses the .. segments before the check, which is what lets the
            // prefix test catch names such as ../out.
            var path = System.IO.Path.GetFullPath(basePath + name + ".json");
            if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("Connection file is outside the storage folder.");
            return path;
        }

    }
}
