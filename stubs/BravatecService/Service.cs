// Stand-in for the maker's web service, which can't be had here. It answers DataAccess on
// 127.0.0.1: POST /{name} with {"Session": id, "Params": {...}} (procedures, data methods, stats
// queries), GET /{path}?name=value (single sign-on URIs), GET /files/{container}/{file} (uploads),
// GET /static/{file} (files beside the program, e.g. the dashboards' dataApp.json).
// Replies are {"Result": ...} or {"Error": message}. Everything is computed from the tables of its
// data file and the request, by the rules in Rules.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BravatecService
{
    /// <summary>
    /// A running stand-in service: its address, its tables (what it holds and has stored) and its
    /// upload folder.
    /// </summary>
    public class Service : IDisposable
    {
        #region Fields
        private const string s_Expired = "Session has expired.";
        private const string s_SessionsTable = "Sessions";
        private readonly HttpListener hl_Listener = new HttpListener();
        private readonly TextWriter tw_Log;
        #endregion

        #region Properties
        /// <summary>The address to set BRAVATEC_SERVICE_URL to, e.g. http://127.0.0.1:5080.</summary>
        public string Address { get; }

        /// <summary>The tables by name (any case); lock the dictionary while reading it.</summary>
        public Dictionary<string, List<JObject>> Tables { get; } = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The folder that uploads are kept in and files are served from.</summary>
        public string UploadFolder { get; }
        #endregion

        #region Starting and stopping
        private Service(string dataFile, int port, string uploadFolder, TextWriter log)
        {
            using (JsonTextReader t_Reader = new JsonTextReader(File.OpenText(dataFile)) { DateParseHandling = DateParseHandling.None })
            {
                foreach (JProperty p in JObject.Load(t_Reader).Properties())
                {
                    Tables[p.Name] = p.Value.Children<JObject>().ToList();
                }
            }

            Address = "http://127.0.0.1:" + port;
            UploadFolder = uploadFolder;
            tw_Log = log;
            Directory.CreateDirectory(UploadFolder);
            hl_Listener.Prefixes.Add(Address + "/");
        }

        /// <summary>
        /// Starts a service on 127.0.0.1:port (a free port when 0) with the tables of dataFile;
        /// uploads go to uploadFolder (a new temporary folder when null); each call is written to
        /// log when given.
        /// </summary>
        public static Service Start(string dataFile, int port, string uploadFolder = null, TextWriter log = null)
        {
            if (port == 0)
            {
                TcpListener t_Free = new TcpListener(IPAddress.Loopback, 0);
                t_Free.Start();
                port = ((IPEndPoint)t_Free.LocalEndpoint).Port;
                t_Free.Stop();
            }

            Service s_Service = new Service(dataFile, port, uploadFolder ?? Path.Combine(Path.GetTempPath(), "BravatecService-" + Guid.NewGuid().ToString("N")), log);
            s_Service.hl_Listener.Start();
            s_Service.Listen();
            return s_Service;
        }

        /// <summary>Stops the service.</summary>
        public void Dispose()
        {
            hl_Listener.Close();
        }

        private async void Listen()
        {
            while (hl_Listener.IsListening)
            {
                HttpListenerContext t_Context;
                try
                {
                    t_Context = await hl_Listener.GetContextAsync();
                }
                catch (Exception) when (!hl_Listener.IsListening)
                {
                    return;
                }

                using (HttpListenerResponse t_Response = t_Context.Response)
                {
                    // Each connection carries one request: the listener may close a kept-alive
                    // connection that the client has begun to reuse, and the request is lost.
                    t_Response.KeepAlive = false;
                    try
                    {
                        lock (Tables)
                        {
                            Answer(t_Context.Request, t_Response);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A request the stand-in can't read (not JSON ...) gets a plain 400.
                        t_Response.StatusCode = 400;
                        tw_Log?.WriteLine("{0} {1} -> 400 {2}", t_Context.Request.HttpMethod, t_Context.Request.Url.AbsolutePath, ex.Message);
                    }
                }
            }
        }
        #endregion

        #region Requests
        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string s_Path = Uri.UnescapeDataString(request.Url.AbsolutePath.Trim('/'));
            if (request.HttpMethod == "GET" && s_Path.StartsWith("files/", StringComparison.Ordinal))
            {
                ServeFile(UploadFolder, s_Path.Substring("files/".Length), response);
                return;
            }

            if (request.HttpMethod == "GET" && s_Path.StartsWith("static/", StringComparison.Ordinal))
            {
                ServeFile(AppContext.BaseDirectory, s_Path.Substring("static/".Length), response);
                return;
            }

            string s_Session = null;
            JObject o_Params = new JObject();
            if (request.HttpMethod == "POST")
            {
                using (JsonTextReader t_Reader = new JsonTextReader(new StreamReader(request.InputStream, Encoding.UTF8)) { DateParseHandling = DateParseHandling.None })
                {
                    JObject o_Body = JObject.Load(t_Reader);
                    s_Session = (string)o_Body["Session"];
                    o_Params = (JObject)o_Body["Params"] ?? o_Params;
                }
            }
            else
            {
                foreach (string s_Key in request.QueryString.AllKeys.Where(k => k != null))
                {
                    o_Params[s_Key] = request.QueryString[s_Key];
                }
            }

            JObject o_Reply = Call(s_Path, s_Session ?? (string)o_Params["Session"], o_Params);
            tw_Log?.WriteLine("{0} {1} -> {2}", request.HttpMethod, s_Path, o_Reply["Error"] ?? Describe(o_Reply["Result"]));

            byte[] b_Body = Encoding.UTF8.GetBytes(o_Reply.ToString(Formatting.None));
            response.ContentType = "application/json";
            response.OutputStream.Write(b_Body, 0, b_Body.Length);
        }

        /// <summary>
        /// Runs the named call in the session with the parameters; returns {"Result": ...} or
        /// {"Error": message}.
        /// </summary>
        public JObject Call(string name, string session, JObject parameters)
        {
            Rule r_Rule = Rules.Find(name);
            if (r_Rule == null)
                return new JObject { ["Error"] = "Unknown procedure: " + name };

            if (r_Rule.Action != Act.SignIn && !r_Rule.Open && !Table(s_SessionsTable).Any(r => (string)r["Session"] == session))
                return new JObject { ["Error"] = s_Expired };

            // Parameter names are read as SQL reads them: without surrounding spaces, and the
            // session is not a column.
            JObject o_Params = new JObject();
            foreach (JProperty p in parameters.Properties().Where(p => p.Name.Trim() != "Session"))
            {
                o_Params[p.Name.Trim()] = p.Value;
            }

            try
            {
                return new JObject { ["Result"] = Run(r_Rule, session, o_Params) };
            }
            catch (Exception ex)
            {
                return new JObject { ["Error"] = ex.Message };
            }
        }

        private static string Describe(JToken result)
        {
            return result is JArray ? ((JArray)result).Count + " row(s)" : result?.ToString(Formatting.None);
        }
        #endregion

        #region Actions
        private JToken Run(Rule rule, string session, JObject parameters)
        {
            switch (rule.Action)
            {
                case Act.SignIn:
                    return SignIn(rule, parameters);
                case Act.Session:
                    JObject o_Session = Table(rule.Table).First(r => (string)r["Session"] == session);
                    return new JObject { ["MultiUserId"] = o_Session["MultiUserId"], ["SingleId"] = o_Session["SingleId"] };
                case Act.Read:
                    return new JArray(Match(rule, parameters).Select(r => r.DeepClone()));
                case Act.Save:
                    return Save(rule, parameters);
                case Act.Mark:
                    List<JObject> l_Rows = Match(rule, parameters).ToList();
                    foreach (JObject o_Row in l_Rows)
                    {
                        foreach (KeyValuePair<string, JToken> kvp in rule.Sets)
                            o_Row[kvp.Key] = kvp.Value.DeepClone();
                    }
                    return new JObject { ["Value"] = l_Rows.Count };
                case Act.Sso:
                    string s_Token = Guid.NewGuid().ToString();
                    JObject o_Token = new JObject { ["Token"] = s_Token, ["Session"] = session };
                    foreach (JProperty p in parameters.Properties().Where(p => p.Name != "Password"))
                        o_Token[p.Name] = p.Value;
                    Table(rule.Table).Add(o_Token);
                    return new JObject { ["Value"] = s_Token };
                case Act.Upload:
                    return Upload(parameters);
                default:
                    return new JObject
                    {
                        ["Value"] = Address + "/files/" + Uri.EscapeDataString(FileUrlPart(rule, parameters, "ContainerName")) + "/" + Uri.EscapeDataString(FileUrlPart(rule, parameters, "FileName"))
                    };
            }
        }

        /// <summary>
        /// A part of a FileUrl: the parameter, else the rule's Set with {name} filled from the
        /// parameters.
        /// </summary>
        private static string FileUrlPart(Rule rule, JObject parameters, string name)
        {
            JToken t_Set;
            if (parameters[name] != null || !rule.Sets.TryGetValue(name, out t_Set))
                return (string)parameters[name];

            return Regex.Replace((string)t_Set, @"\{(\w+)\}", m => Text(parameters.GetValue(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)) ?? "");
        }

        private JToken SignIn(Rule rule, JObject parameters)
        {
            JObject o_User = Table(rule.Table).FirstOrDefault(r =>
                string.Equals((string)r["Username"], (string)parameters["Username"], StringComparison.OrdinalIgnoreCase)
                && (string)r["Password"] == (string)parameters["Password"]);
            if (o_User == null)
                return new JObject { ["Value"] = "" };

            string s_Session = Guid.NewGuid().ToString("N");
            JObject o_Session = new JObject
            {
                ["Session"] = s_Session,
                ["Username"] = o_User["Username"],
                ["MultiUserId"] = o_User["MultiUserId"] ?? 0,
                ["SingleId"] = o_User["SingleId"] ?? 0
            };
            foreach (JProperty p in parameters.Properties().Where(p => p.Name != "Username" && p.Name != "Password"))
                o_Session[p.Name] = p.Value;
            Table(s_SessionsTable).Add(o_Session);

            return new JObject { ["Value"] = s_Session };
        }

        private JToken Save(Rule rule, JObject parameters)
        {
            List<JObject> l_Table = Table(rule.Table);
            JProperty p_Id = parameters.Properties().FirstOrDefault(p => string.Equals(rule.ColumnOf(p.Name), rule.IdColumn, StringComparison.OrdinalIgnoreCase));
            JObject o_Row = p_Id == null || Text(p_Id.Value) == null || Text(p_Id.Value) == "0"
                ? null
                : l_Table.FirstOrDefault(r => Same(Column(r, rule.IdColumn), p_Id.Value));
            if (o_Row == null)
            {
                o_Row = new JObject { [rule.IdColumn] = l_Table.Select(r => (int?)Column(r, rule.IdColumn) ?? 0).DefaultIfEmpty(0).Max() + 1 };
                l_Table.Add(o_Row);
            }

            foreach (JProperty p in parameters.Properties().Where(p => p != p_Id))
                o_Row[rule.ColumnOf(p.Name)] = p.Value;
            foreach (KeyValuePair<string, JToken> kvp in rule.Sets)
                o_Row[kvp.Key] = kvp.Value.DeepClone();

            JObject o_Result = (JObject)o_Row.DeepClone();
            JToken t_Id = Column(o_Row, rule.IdColumn);
            o_Result["NewId"] = t_Id;
            o_Result["Value"] = t_Id;
            if (o_Result["Id"] == null)
                o_Result["Id"] = t_Id;
            return o_Result;
        }

        private JToken Upload(JObject parameters)
        {
            string s_Folder = Path.Combine(UploadFolder, (string)parameters["Container"]);
            Directory.CreateDirectory(s_Folder);
            string s_File = Path.Combine(s_Folder, (string)parameters["Id"] + "." + (string)parameters["Extension"]);
            byte[] b_Chunk = Convert.FromBase64String((string)parameters["BytesBase64String"]);
            using (FileStream fs = new FileStream(s_File, (int)parameters["ChunkNo"] <= 1 ? FileMode.Create : FileMode.Append))
            {
                fs.Write(b_Chunk, 0, b_Chunk.Length);
            }

            return new JObject { ["Value"] = "Success" };
        }

        private void ServeFile(string folder, string relativePath, HttpListenerResponse response)
        {
            string s_Root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string s_File = Path.GetFullPath(Path.Combine(s_Root, relativePath));
            if (!s_File.StartsWith(s_Root, StringComparison.Ordinal) || !File.Exists(s_File))
            {
                response.StatusCode = 404;
                return;
            }

            byte[] b_File = File.ReadAllBytes(s_File);
            response.ContentType = "application/octet-stream";
            response.OutputStream.Write(b_File, 0, b_File.Length);
            tw_Log?.WriteLine("GET {0} -> {1} bytes", relativePath, b_File.Length);
        }
        #endregion

        #region Tables
        /// <summary>The named table, made empty when the data has none.</summary>
        private List<JObject> Table(string name)
        {
            List<JObject> l_Table;
            if (!Tables.TryGetValue(name, out l_Table))
            {
                l_Table = new List<JObject>();
                Tables[name] = l_Table;
            }

            return l_Table;
        }

        /// <summary>
        /// The rows whose columns equal the given parameters and the rule's Where columns. A null
        /// parameter, or one naming a column that no row of the table has, does not filter; a list
        /// matches any of its values.
        /// </summary>
        private IEnumerable<JObject> Match(Rule rule, JObject parameters)
        {
            List<JObject> l_Table = Table(rule.Table);
            var l_Filters = parameters.Properties()
                .Where(p => p.Value.Type != JTokenType.Null)
                .Select(p => new { Column = rule.ColumnOf(p.Name), p.Value })
                .Where(f => l_Table.Any(r => Column(r, f.Column) != null))
                .Concat(rule.Wheres.Select(w => new { Column = w.Key, w.Value }))
                .ToList();

            return l_Table.Where(r => l_Filters.All(f => Same(Column(r, f.Column), f.Value)));
        }

        private static JToken Column(JObject row, string column)
        {
            return row.GetValue(column, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Compares a column with a value as SQL would: numbers by value, text in any case.</summary>
        private static bool Same(JToken column, JToken value)
        {
            if (value is JArray)
                return value.Any(v => Same(column, v));

            string s_Column = Text(column);
            return s_Column != null && string.Equals(s_Column, Text(value), StringComparison.OrdinalIgnoreCase);
        }

        private static string Text(JToken value)
        {
            if (value == null || value.Type == JTokenType.Null)
                return null;
            if (value.Type == JTokenType.Boolean)
                return (bool)value ? "1" : "0";
            if (value.Type == JTokenType.Integer || value.Type == JTokenType.Float)
                return ((double)value).ToString(CultureInfo.InvariantCulture);

            return value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None);
        }
        #endregion
    }
}
