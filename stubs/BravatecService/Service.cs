// Stand-in for the maker's web service, which can't be had here. It answers DataAccess on
// 127.0.0.1: POST /{name} with {"Session": id, "Params": {...}} (procedures, data methods, stats
// queries), GET /{path}?name=value (single sign-on URIs), GET /{media handler}?SSO=token (uploaded
// media), GET /{course page}?SSO=token (the learning console's course pages), GET /files/{container}/{file} (uploads), GET /static/{file} (files beside the program,
// e.g. the dashboards' dataApp.json).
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

            // The files the data's rows name (stored before the start) sit in a "files" folder beside the data file.
            string s_Stored = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), "files");
            foreach (string s_File in Directory.Exists(s_Stored) ? Directory.GetFiles(s_Stored, "*", SearchOption.AllDirectories) : new string[0])
            {
                string s_Copy = Path.Combine(UploadFolder, Path.GetRelativePath(s_Stored, s_File));
                Directory.CreateDirectory(Path.GetDirectoryName(s_Copy));
                File.Copy(s_File, s_Copy, true);
            }
            hl_Listener.Prefixes.Add(Address + "/");
        }

        /// <summary>
        /// Starts a service on 127.0.0.1:port (a free port when 0) with the tables of dataFile and
        /// the files of the "files" folder beside it; uploads go to uploadFolder (a new temporary folder when null); each call is written to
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

                // A service stopped while it answers drops that reply.
                try
                {
                    using (HttpListenerResponse t_Response = t_Context.Response)
                    {
                        // Each reply closes its connection: the listener drops a kept-alive connection
                        // that is used again while another one opens, and the caller then gets no reply.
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
                catch (ObjectDisposedException) when (!hl_Listener.IsListening)
                {
                    return;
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

            Rule r_Media = Rules.Find(s_Path);
            if (request.HttpMethod == "GET" && r_Media != null && r_Media.Action == Act.Media)
            {
                ServeMedia(r_Media, request.QueryString["SSO"], response);
                return;
            }

            if (request.HttpMethod == "GET" && r_Media != null && r_Media.Action == Act.Course)
            {
                ServeCourse(r_Media, request.QueryString["SSO"], response);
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
                JToken t_Result = Run(r_Rule, session, o_Params);
                for (Rule r_Next = r_Rule.Next; r_Next != null; r_Next = r_Next.Next)
                    Run(r_Next, session, o_Params);
                return new JObject { ["Result"] = t_Result };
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
                    return rule.NearestParams == null ? Read(rule, session, parameters) : Nearest(rule, parameters);
                case Act.Count:
                    return new JObject { ["Value"] = Match(rule, parameters).Count() };
                case Act.Save:
                    return Save(rule, session, parameters);
                case Act.Mark:
                    List<JObject> l_Rows = Match(rule, parameters).ToList();
                    foreach (JObject o_Row in l_Rows)
                    {
                        foreach (KeyValuePair<string, JToken> kvp in rule.Sets)
                            o_Row[kvp.Key] = Fill(kvp.Value, parameters);
                    }
                    return new JObject { ["Value"] = l_Rows.Count };
                case Act.Sso:
                    string s_Token = Guid.NewGuid().ToString();
                    JObject o_Token = new JObject { ["Token"] = s_Token, ["Session"] = session };
                    foreach (JProperty p in parameters.Properties().Where(p => p.Name != "Password"))
                        o_Token[p.Name] = p.Value;
                    Table(rule.Table).Add(o_Token);
                    return new JObject { ["Value"] = s_Token, [rule.IdColumn] = s_Token };
                case Act.Upload:
                    return Upload(parameters);
                case Act.Delete:
                    List<JObject> l_Gone = Match(rule, parameters).ToList();
                    Table(rule.Table).RemoveAll(l_Gone.Contains);
                    return new JObject { ["Value"] = l_Gone.Count };
                case Act.Sum:
                    return Sum(rule, parameters);
                case Act.Send:
                    return Send(rule, session, parameters);
                default:
                    return FileUrl(rule, parameters);
            }
        }

        private JToken FileUrl(Rule rule, JObject parameters)
        {
            JObject o_Params = new JObject();
            foreach (JProperty p in parameters.Properties())
                o_Params[rule.ColumnOf(p.Name)] = p.Value;
            string s_Container = (string)(o_Params["ContainerName"] ?? rule.Sets["ContainerName"]);
            JToken t_Extension;
            string s_File = (string)o_Params["FileName"] ?? (string)o_Params["Id"] + "." + (string)(o_Params["Extension"] ?? (rule.Sets.TryGetValue("Extension", out t_Extension) ? t_Extension : null));
            string s_Url = Address + "/files/" + Uri.EscapeDataString(s_Container) + "/" + Uri.EscapeDataString(s_File);
            string s_Folder = Path.Combine(UploadFolder, s_Container);
            string s_Written = rule.Sets.ContainsKey("Extension") && Directory.Exists(s_Folder) ? Directory.GetFiles(s_Folder, (string)o_Params["Id"] + ".*").FirstOrDefault() : null;
            if (s_Written != null && Path.GetFileName(s_Written) != s_File)
                File.Move(s_Written, Path.Combine(s_Folder, s_File), true);

            JObject o_Row = rule.Table == null ? null : Table(rule.Table).FirstOrDefault(r => Same(Column(r, rule.IdColumn), o_Params["Id"]));
            if (o_Row != null)
                o_Row[rule.ColumnOf("Value")] = s_Url;
            return new JObject { ["Value"] = s_Url };
        }

        /// <summary>
        /// The matching rows, searched, sorted and paged as the rule says, counted by a column, or
        /// the rule's field of the first of them; each row with its CountOf counts.
        /// </summary>
        private JToken Read(Rule rule, string session, JObject parameters)
        {
            IEnumerable<JObject> l_Rows = Match(rule, parameters);
            if (rule.AwaitingColumns != null)
            {
                JToken t_Value = parameters.GetValue(rule.AwaitingColumns[0], StringComparison.OrdinalIgnoreCase);
                l_Rows = l_Rows.Where(r => !Same(Column(r, rule.AwaitingColumns[1]), t_Value) || rule.AwaitingColumns.Skip(2).All(c => Text(Column(r, c)) == null));
            }

            if (rule.SearchParam != null)
            {
                string s_Text = Text(parameters.GetValue(rule.SearchParam, StringComparison.OrdinalIgnoreCase)) ?? "";
                l_Rows = l_Rows.Where(r => string.Join(" ", rule.SearchColumns.Select(c => Text(Column(r, c)))).IndexOf(s_Text, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            string[] sa_Order;
            if (rule.SortParam != null && rule.Sorts.TryGetValue(Text(parameters.GetValue(rule.SortParam, StringComparison.OrdinalIgnoreCase)) ?? "", out sa_Order))
            {
                IOrderedEnumerable<JObject> l_Sorted = l_Rows.OrderBy(r => 0);
                foreach (string s_Order in sa_Order)
                {
                    string s_Column = s_Order.Split(' ')[0];
                    l_Sorted = s_Order.EndsWith(" desc", StringComparison.OrdinalIgnoreCase)
                        ? l_Sorted.ThenByDescending(r => Column(r, s_Column), new ValueComparer())
                        : l_Sorted.ThenBy(r => Column(r, s_Column), new ValueComparer());
                }

                l_Rows = l_Sorted;
            }

            if (rule.PageParams != null)
            {
                int i_From = (int?)parameters.GetValue(rule.PageParams[0], StringComparison.OrdinalIgnoreCase) ?? 1;
                int i_To = (int?)parameters.GetValue(rule.PageParams[1], StringComparison.OrdinalIgnoreCase) ?? int.MaxValue;
                l_Rows = l_Rows.Skip(i_From - 1).Take(i_To - i_From + 1);
            }

            if (rule.CountByColumn != null)
            {
                return new JArray(l_Rows.GroupBy(r => Text(Column(r, rule.CountByColumn))).Select(g => new JObject
                {
                    [rule.CountByColumn] = Column(g.First(), rule.CountByColumn),
                    [rule.CountColumn] = g.Count()
                }));
            }

            if (rule.FieldColumn != null)
            {
                JObject o_First = l_Rows.FirstOrDefault();
                return o_First == null ? JValue.CreateNull() : Column(o_First, rule.FieldColumn)?.DeepClone();
            }

            JToken t_User = UserOf(session);
            return new JArray(l_Rows.Select(r =>
            {
                JObject o_Row = (JObject)r.DeepClone();
                foreach (Rule.Lookup lk in rule.Counts)
                    o_Row[lk.Column] = Table(lk.Table).Count(c => Same(Column(c, lk.KeyColumn), Column(o_Row, lk.KeyColumn)) && Text(Column(c, "Active")) != "0" && (lk.Param == null || Same(Column(c, lk.Param), t_User)) && lk.Columns.All(u => Text(Column(c, u)) == null));
                Rule r_Tally;
                if (rule.TallyColumns != null && rule.Tallies.TryGetValue(Text(Column(o_Row, rule.TallyColumns[1])) ?? "", out r_Tally))
                    o_Row[rule.TallyColumns[0]] = ((JArray)Read(r_Tally, session, parameters)).Count;
                return o_Row;
            }));
        }

        /// <summary>
        /// The totals of a Sum: the table's rows, each filled by the rule's From lookups (those with
        /// a When only on the rows it names), that match the parameters, grouped and added up as
        /// SumBy says.
        /// </summary>
        private JToken Sum(Rule rule, JObject parameters)
        {
            List<JObject> l_Filled = new List<JObject>();
            foreach (JObject o_Row in Table(rule.Table))
            {
                JObject o_Filled = (JObject)o_Row.DeepClone();
                foreach (Rule.Lookup lk in rule.Froms.Where(l => l.WhenColumn == null || Same(Column(o_Filled, l.WhenColumn), l.WhenValue)))
                    o_Filled[lk.Column] = Find(lk, Column(o_Filled, lk.Param));
                l_Filled.Add(o_Filled);
            }

            string[] sa_By = rule.SumColumns.Skip(3).ToArray();
            bool b_Positive = Text(parameters.GetValue(rule.SumColumns[2], StringComparison.OrdinalIgnoreCase)) == "1";
            return new JArray(Match(rule, parameters, l_Filled)
                .Where(r => !b_Positive || ((long?)Column(r, rule.SumColumns[0]) ?? 0) >= 0)
                .GroupBy(r => string.Join("\n", sa_By.Select(c => Text(Column(r, c)))))
                .Select(g =>
                {
                    JObject o_Total = new JObject();
                    foreach (string s_Column in sa_By.Concat(rule.Froms.Select(l => l.Column)).Distinct())
                        o_Total[s_Column] = Column(g.Last(), s_Column)?.DeepClone();
                    o_Total[rule.SumColumns[1]] = g.Sum(r => (long?)Column(r, rule.SumColumns[0]) ?? 0);
                    return o_Total;
                }));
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

        private JToken Save(Rule rule, string session, JObject parameters)
        {
            List<JObject> l_Table = Table(rule.Table);
            JProperty p_Id = parameters.Properties().FirstOrDefault(p => string.Equals(rule.ColumnOf(p.Name), rule.IdColumn, StringComparison.OrdinalIgnoreCase));
            JObject o_Row = rule.SessionColumn != null ? l_Table.FirstOrDefault(r => Same(Column(r, rule.SessionColumn), UserOf(session, rule.SessionColumn)))
                : p_Id == null || Text(p_Id.Value) == null || Text(p_Id.Value) == "0"
                ? null
                : l_Table.FirstOrDefault(r => Same(Column(r, rule.IdColumn), p_Id.Value));
            bool b_New = o_Row == null;
            if (b_New)
            {
                o_Row = new JObject { [rule.IdColumn] = l_Table.Select(r => (int?)Column(r, rule.IdColumn) ?? 0).DefaultIfEmpty(0).Max() + 1 };
                l_Table.Add(o_Row);
            }

            Store(rule, session, parameters, o_Row, b_New, p_Id);

            JObject o_Result = (JObject)o_Row.DeepClone();
            JToken t_Id = Column(o_Row, rule.IdColumn);
            o_Result["NewId"] = t_Id;
            o_Result["Value"] = t_Id;
            if (o_Result["Id"] == null)
                o_Result["Id"] = t_Id;
            if (rule.ReachColumn != null)
                o_Result[rule.ReachColumn] = Table(rule.ReachTable).Count(r => rule.ReachParams.Any(kvp => (Text(parameters.GetValue(kvp.Key, StringComparison.OrdinalIgnoreCase)) ?? "").Split(',').Any(s => s != "" && Same(Column(r, kvp.Value), s))));
            return o_Result;
        }

        /// <summary>
        /// Stores in the row the parameters (but the one skipped) under their columns, the rule's From
        /// lookups (those of the signed-in user only in a new row) and its Sets (and OnInsert values,
        /// in a new row).
        /// </summary>
        private void Store(Rule rule, string session, JObject parameters, JObject row, bool isNew, JProperty skip = null)
        {
            foreach (JProperty p in parameters.Properties().Where(p => p != skip))
                row[rule.ColumnOf(p.Name)] = p.Value;
            foreach (Rule.Lookup lk in rule.Froms.Where(l => l.Param != null || isNew))
                row[lk.Column] = Find(lk, lk.Param == null ? UserOf(session) : parameters.GetValue(lk.Param, StringComparison.OrdinalIgnoreCase));
            foreach (KeyValuePair<string, JToken> kvp in rule.Sets.Concat(isNew ? rule.Inserts : Enumerable.Empty<KeyValuePair<string, JToken>>()))
                row[kvp.Key] = Fill(kvp.Value, parameters);
        }

        /// <summary>
        /// One recipient's copy of a message (see Act.Send): it joins the sender's own copy of the
        /// day with the same title and body that hasn't gone to them yet, else a new message with
        /// the sender's own copy (theirs too when they send it to themselves); the recipient is
        /// added to the message's assigns and every copy lists the assigns' names.
        /// </summary>
        private JToken Send(Rule rule, string session, JObject parameters)
        {
            List<JObject> l_Table = Table(rule.Table), l_Assigns = Table("MessageAssign");
            JObject o_Copy = new JObject();
            Store(rule, session, parameters, o_Copy, true);

            JObject o_Own = l_Table.LastOrDefault(r => Same(Column(r, "MultiUserId"), o_Copy["CreateId"])
                && new[] { "CreateId", "MessageTitle", "HtmlContent", "CreateDate" }.All(c => Same(Column(r, c), o_Copy[c]))
                && !l_Assigns.Any(a => Same(Column(a, rule.IdColumn), Column(r, rule.IdColumn)) && Same(Column(a, "MultiUserId"), o_Copy["MultiUserId"])));
            if (o_Own == null)
            {
                o_Own = (JObject)o_Copy.DeepClone();
                o_Own[rule.IdColumn] = l_Table.Select(r => (int?)Column(r, rule.IdColumn) ?? 0).DefaultIfEmpty(0).Max() + 1;
                o_Own["MultiUserId"] = o_Copy["CreateId"];
                o_Own["HasRead"] = 1;
                l_Table.Add(o_Own);
            }

            JToken t_Id = Column(o_Own, rule.IdColumn);
            o_Copy[rule.IdColumn] = t_Id;
            if (!Same(o_Copy["MultiUserId"], o_Copy["CreateId"]))
                l_Table.Add(o_Copy);
            JObject o_To = Table("MultiUser").FirstOrDefault(r => Same(Column(r, "MultiUserId"), o_Copy["MultiUserId"]));
            l_Assigns.Add(new JObject { [rule.IdColumn] = t_Id, ["MultiUserId"] = o_Copy["MultiUserId"], ["FirstName"] = o_To?["Firstname"], ["Surname"] = o_To?["Surname"] });
            string s_Names = string.Join(", ", l_Assigns.Where(a => Same(Column(a, rule.IdColumn), t_Id)).Select(a => Text(Column(a, "FirstName")) + " " + Text(Column(a, "Surname"))));
            foreach (JObject o_Row in l_Table.Where(r => Same(Column(r, rule.IdColumn), t_Id)))
                o_Row["Recipients"] = s_Names;
            return new JObject { ["NewId"] = t_Id, ["Value"] = t_Id };
        }

        /// <summary>
        /// The matching rows with a position, nearest the parameters' point first, each with its
        /// Distance in miles (great-circle), at most the count parameter's number of rows.
        /// </summary>
        private JToken Nearest(Rule rule, JObject parameters)
        {
            double d_Lat = double.Parse(Text(parameters[rule.NearestParams[0]]), CultureInfo.InvariantCulture) * Math.PI / 180;
            double d_Long = double.Parse(Text(parameters[rule.NearestParams[1]]), CultureInfo.InvariantCulture) * Math.PI / 180;
            JArray l_Rows = new JArray();
            foreach (JObject o_Row in Match(rule, parameters).Where(r => Text(Column(r, "Latitude")) != null && Text(Column(r, "Longitude")) != null))
            {
                double d_RowLat = (double)Column(o_Row, "Latitude") * Math.PI / 180;
                double d_RowLong = (double)Column(o_Row, "Longitude") * Math.PI / 180;
                double d_Haversine = Math.Pow(Math.Sin((d_RowLat - d_Lat) / 2), 2) + Math.Cos(d_Lat) * Math.Cos(d_RowLat) * Math.Pow(Math.Sin((d_RowLong - d_Long) / 2), 2);
                JObject o_Near = (JObject)o_Row.DeepClone();
                o_Near["Distance"] = 2 * 3958.8 * Math.Asin(Math.Sqrt(d_Haversine));
                l_Rows.Add(o_Near);
            }

            return new JArray(l_Rows.OrderBy(r => (double)r["Distance"]).Take((int?)parameters[rule.NearestParams[2]] ?? l_Rows.Count));
        }

        /// <summary>
        /// The value a From lookup gives for the key: the column's value of the matching row, or the
        /// values of its columns joined by spaces; null when no row matches.
        /// </summary>
        private JToken Find(Rule.Lookup lookup, JToken key)
        {
            JObject o_Found = Table(lookup.Table).FirstOrDefault(r => Same(Column(r, lookup.KeyColumn), key));
            if (o_Found == null)
                return JValue.CreateNull();
            if (lookup.Columns.Length == 1)
                return Column(o_Found, lookup.Columns[0])?.DeepClone() ?? JValue.CreateNull();

            return string.Join(" ", lookup.Columns.Select(c => Text(Column(o_Found, c))).Where(t => t != null));
        }

        /// <summary>True when the rule has no Search, or the row's search columns hold its text.</summary>
        private JToken Upload(JObject parameters)
        {
            // A part named only by FileName (no container, no part number) is added to that file.
            string s_Folder = Path.Combine(UploadFolder, (string)parameters["Container"] ?? "");
            Directory.CreateDirectory(s_Folder);
            string s_File = Path.Combine(s_Folder, (string)parameters["FileName"] ?? (string)parameters["Id"] + "." + (string)parameters["Extension"]);
            byte[] b_Chunk = Convert.FromBase64String((string)parameters["BytesBase64String"]);
            using (FileStream fs = new FileStream(s_File, (int?)parameters["ChunkNo"] <= 1 ? FileMode.Create : FileMode.Append))
            {
                fs.Write(b_Chunk, 0, b_Chunk.Length);
            }

            return new JObject { ["Value"] = "Success" };
        }

        /// <summary>A rule's set value, its {name}, {Address} and {Now} filled from the request.</summary>
        private JToken Fill(JToken value, JObject parameters)
        {
            if (value.Type != JTokenType.String)
                return value.DeepClone();

            return Regex.Replace((string)value, @"\{(\w+)\}", m => m.Groups[1].Value == "Address" ? Address : m.Groups[1].Value == "Now" ? DateTime.Now.ToString("s", CultureInfo.InvariantCulture) : Text(parameters.GetValue(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)) ?? "");
        }

        private void ServeMedia(Rule rule, string token, HttpListenerResponse response)
        {
            JObject o_Token = Table(rule.Table).FirstOrDefault(r => (string)r["Token"] == token);
            string[] sa_Key = ((string)o_Token?["Key"] ?? "").Split(';');
            string s_Folder = Path.Combine(UploadFolder, sa_Key.Length < 2 ? "" : sa_Key[sa_Key.Length - 2]);
            string s_File = sa_Key.Length < 2 || !Directory.Exists(s_Folder) ? null : Directory.GetFiles(s_Folder, sa_Key[sa_Key.Length - 1] + ".*").FirstOrDefault();
            ServeFile(UploadFolder, s_File == null ? "" : Path.GetRelativePath(UploadFolder, s_File), response);
        }

        private void ServeCourse(Rule rule, string token, HttpListenerResponse response)
        {
            JObject o_Token = Table(rule.Table).FirstOrDefault(r => (string)r["Token"] == token);
            JObject o_Session = o_Token == null ? null : Table(s_SessionsTable).FirstOrDefault(r => (string)r["Session"] == (string)o_Token["Session"]);
            if (o_Session == null)
            {
                response.StatusCode = 403;
                tw_Log?.WriteLine("GET {0} -> 403 unknown token", rule.Name);
                return;
            }

            JObject o_User = Table("MultiUser").FirstOrDefault(r => Same(Column(r, "MultiUserId"), o_Session["MultiUserId"])) ?? new JObject();
            string s_Page = "<html><body><h1>" + WebUtility.HtmlEncode((string)o_Token["Guid"]) + "</h1><p>Course key " + WebUtility.HtmlEncode((string)o_Token["Key"])
                + "</p><p>Learner: " + WebUtility.HtmlEncode(Text(Column(o_User, "Firstname")) + " " + Text(Column(o_User, "Surname"))) + "</p></body></html>";
            byte[] b_Page = Encoding.UTF8.GetBytes(s_Page);
            response.ContentType = "text/html";
            response.OutputStream.Write(b_Page, 0, b_Page.Length);
            tw_Log?.WriteLine("GET {0} -> course page for {1}", rule.Name, o_Token["Key"]);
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
        /// parameter, one naming a column that no row of the table has, or one that steers a
        /// search, sort or page, does not filter; a list matches any of its values, and a parameter
        /// the rule matches against several columns (MatchAny) any of them. Rows given (a Sum's)
        /// stand for the table's.
        /// </summary>
        private IEnumerable<JObject> Match(Rule rule, JObject parameters, List<JObject> rows = null)
        {
            List<JObject> l_Table = rows ?? Table(rule.Table);
            var l_Filters = parameters.Properties()
                .Where(p => p.Value.Type != JTokenType.Null && !rule.Steers(p.Name))
                .Select(p => new { Columns = rule.ColumnsOf(p.Name), p.Value })
                .Where(f => l_Table.Any(r => f.Columns.Any(c => Column(r, c) != null)))
                .Concat(rule.Wheres.Select(w => new { Columns = new[] { w.Key }, w.Value }))
                .ToList();

            return l_Table.Where(r => l_Filters.All(f => f.Columns.Any(c => Same(Column(r, c), f.Value))));
        }

        /// <summary>The MultiUserId of the session's user, or the session's other column (null for no session).</summary>
        private JToken UserOf(string session, string column = "MultiUserId")
        {
            return Table(s_SessionsTable).FirstOrDefault(r => (string)r["Session"] == session)?[column];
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

        /// <summary>Orders column values as SQL would: numbers by value, text in any case, nulls first.</summary>
        private class ValueComparer : IComparer<JToken>
        {
            public int Compare(JToken x, JToken y)
            {
                string s_X = Text(x), s_Y = Text(y);
                double d_X, d_Y;
                if (s_X == null || s_Y == null)
                    return (s_X == null ? 0 : 1) - (s_Y == null ? 0 : 1);
                if (double.TryParse(s_X, NumberStyles.Float, CultureInfo.InvariantCulture, out d_X) && double.TryParse(s_Y, NumberStyles.Float, CultureInfo.InvariantCulture, out d_Y))
                    return d_X.CompareTo(d_Y);

                return string.Compare(s_X, s_Y, StringComparison.OrdinalIgnoreCase);
            }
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
