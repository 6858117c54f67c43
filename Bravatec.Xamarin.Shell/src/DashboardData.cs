/*
 * Downloads a dashboard JSON document over HTTP while a DashboardData is being constructed, then
 * builds Dashboard objects from it on request. Each Dashboard then builds Widget objects from its
 * own "widgets" array. The constructor blocks until the download and parse finish, and
 * GetDashboards keeps its list in a field, so later calls return the same list. Every Dashboard
 * gets the roxieUrl and roxiePort read from the document's "settings" object, plus its own JSON
 * token. Each Widget holds a reference back to the Dashboard that built it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.DownloadManager.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    public class DashboardData
    {
        /// <summary>
        /// Stays null until the first GetDashboards call, then holds the list returned by every
        /// later call.
        /// </summary>
        private List<Dashboard> dashboards;

        private JObject DashboardJson { set; get; }

        public DashboardData()
        {
            // The constructor does the network fetch and parse, so a download or parse failure
            // throws from here and no object is created.
            DashboardJson = GetDashboardJson();
        }

        private JObject GetDashboardJson(int? mutliId = null, int? multiUserId = null)
        {
            // The timestamp query value changes the URL on each load, so a cached copy of the file
            // is not reused.
            // The file's address is the setting BRAVATEC_DASHBOARD_URL, the CDN address when unset.
            string jsonPath = (Environment.GetEnvironmentVariable("BRAVATEC_DASHBOARD_URL") ?? "https://cdn.example/visualisationscriptsdata/dataApp.json") + "?random=" + DateTime.Now.ToString("yyyyMMddhhmmss");

            var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());
            Task<string> task = client.GetStringAsync(jsonPath);
            // Blocks the calling thread until the download ends; a failed request surfaces as an
            // AggregateException from Wait.
            task.Wait();
            jsonPath = task.Result;
            // Splits the text on Environment.NewLine, drops empty lines, trims each remaining line
            // and joins them again. Line endings other than the platform's own are not split.
            jsonPath = String.Join(Environment.NewLine,
                jsonPath.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(formattedLine => formattedLine.Trim()));

            // The cast requires the top-level JSON value to be an object; a top-level array would
            // make it throw.
            return (JObject) JsonConvert.DeserializeObject(jsonPath.Trim());
        }

        public List<Dashboard> GetDashboards()
        {
            if (dashboards != null)
            {
                return dashboards;
            }
            else
            {
                // The list is assigned before "settings" is checked, so a document without
                // settings still caches an empty list and is not read again.
                dashboards = new List<Dashboard>();
            }

            // Ids are positions in the "dashboards" array: the first entry gets 0, the second 1,
            // and so on.
            var id = 0;

            JToken settings = null;
            if (DashboardJson["settings"] != null)
            {
                settings = DashboardJson["settings"];
            }

            if (settings == null) {

                return dashboards;
            }

            var roxieUrl = settings.Value<string>("roxieUrl");
            var roxiePort = settings.Value<long>("roxiePort");

            foreach (var dashboard in DashboardJson.SelectToken("dashboards"))
            {
                // All dashboards share the same Roxie address and port from "settings", and each
                // keeps its raw JSON for later widget and name lookups.
                dashboards.Add(new Dashboard()
                {
                    RoxieUrl = roxieUrl,
                    RoxiePort = roxiePort,
                    DashboardData = dashboard,
                    Id = id
                });
                id++;
            }

            return dashboards;
        }
    }

    public class Dashboard
    {
        private string _displayName;

        public string RoxieUrl { set; get; }
        public long RoxiePort { set; get; }
        /// <summary>
        /// Reads "displayName" from the JSON on first access and caches it; a value assigned
        /// through the setter takes precedence. If the JSON has no name, the result is null and the
        /// lookup repeats on the next access.
        /// </summary>
        public string DisplayName { 
            get { 
                if (_displayName != null) 
                    return _displayName;
                
                _displayName = DashboardData.Value<string>("displayName");
                return _displayName;
            } 
            set { _displayName = value; } }

        /// <summary>
        /// Derived from DisplayName on every read, for example "Sales Overview" becomes
        /// "Sales_Overview".
        /// </summary>
        public string SafeDisplayName { get { return DisplayName.Replace(" ", "_"); } }
        public JToken DashboardData { set; get; }
        public int Id { set; get; }

        /// <summary>
        /// Builds a fresh list on every call, so repeated calls return new Widget objects whose ids
        /// again start at 0.
        /// </summary>
        public List<Widget> GetWidgets()
        {
            var widgets = new List<Widget>();
            var id = 0;
            foreach (var widget in DashboardData.SelectToken("widgets"))
            {
                // A widget is kept only when "source" is an object with a "query" string, a
                // "paramaters" object and a "columns" array, and the widget also has a
                // "properties" object and a "layout" object. Any other entry is skipped without
                // using an id.
                if (widget.SelectToken("source") != null && widget.SelectToken("source") is Newtonsoft.Json.Linq.JObject)
                {
                    var source = (Newtonsoft.Json.Linq.JObject)widget.SelectToken("source");
                    if (source.Value<string>("query") != null && source.SelectToken("paramaters") != null && source.SelectToken("paramaters") is Newtonsoft.Json.Linq.JObject &&
                        source.SelectToken("columns") != null && source.SelectToken("columns") is Newtonsoft.Json.Linq.JArray)
                    {
                        var roxieQuery = source.Value<string>("query");
                        var paramatersObject = (Newtonsoft.Json.Linq.JObject)source.SelectToken("paramaters");

                        //Convert our JObject (paramaters), to a C# Dictionary (via looping through - was having issues)
                        var roxieParamaters = new Dictionary<string, string>();
                        foreach (var parameter in paramatersObject)
                        {
                           // Each value is stored as its ToString text, so a nested object or
                           // array is kept as its JSON text.
                           roxieParamaters.Add(parameter.Key, parameter.Value.ToString()); 
                        }

                        var columnsArray = (Newtonsoft.Json.Linq.JArray)source.SelectToken("columns");

                        //Convert our JArray (columns), to a C# List (via looping through - was having issues)
                        var roxieColumns = new List<string>();
                        foreach (var column in columnsArray)
                        {
                            // Each column token becomes its string form in array order.
                            roxieColumns.Add(column.ToString());
                        }

                        var isInteractive = widget.Value<bool>("isInteractive");
                        var description = widget.Value<string>("description") != null ? widget.Value<string>("description") : null;
                        var widgetType = widget.Value<string>("widgetType") != null ? widget.Value<string>("widgetType") : null;
                        var api = widget.Value<string>("api") != null ? widget.Value<string>("api") : null;
                        var type = widget.Value<string>("type") != null ? widget.Value<string>("type") : null;

                        //Convert our JObject (properties), to a C# Dictionary (via looping through - was having issues)
                        var properties = new Dictionary<string, string>();
                        if (widget.SelectToken("properties") != null && widget.SelectToken("properties") is JObject)
                        {
                            foreach (var property in (JObject)widget.SelectToken("properties"))
                            {
                                properties.Add(property.Key, property.Value.ToString());
                            }

                            // Because this check sits inside the properties branch, a widget with
                            // a layout but no properties object is dropped.
                            if (widget.SelectToken("layout") != null && widget.SelectToken("layout") is JObject)
                            {
                                var layout = (Newtonsoft.Json.Linq.JObject)widget.SelectToken("layout");
                                var layoutClass = new WidgetLayout()
                                {
                                    Width = layout.Value<string>("width") != null ? layout.Value<string>("width") : "null",
                                    Height = layout.Value<string>("height") != null ? layout.Value<string>("height") : "null"
                                };

                                var isHidden = widget.Value<bool>("hidden");

                                // The id increments only here, so it counts kept widgets. For
                                // example, with entries valid, missing layout, valid, the two kept
                                // widgets get ids 0 and 1.
                                widgets.Add(new Widget()
                                {
                                    Id = id++,
                                    RoxieQuery = roxieQuery,
                                    RoxieParamaters = roxieParamaters,
                                    RoxieColumns = roxieColumns,
                                    Data = new WidgetData()
                                    {
                                        IsInteractive = isInteractive,
                                        Description = description,
                                        WidgetType = widgetType,
                                        Type = type,
                                        Api = api,
                                        Layout = layoutClass,
                                        Properties = properties
                                    },
                                    IsHidden = isHidden,
                                    Dashboard = this
                                });
                            }
                        }
                    }
                }
            }

            return widgets;
        }
    }

    /// <summary>
    /// Holds one widget's query, its parameters and columns as plain collections, the display data,
    /// and the Dashboard it came from.
    /// </summary>
    public class Widget
    {
        public string RoxieQuery { set; get; }
        public Dictionary<string, string> RoxieParamaters { set; get; }
        public List<string> RoxieColumns { set; get; }
        public WidgetData Data { set; get; }
        public Dashboard Dashboard { set; get; }
        public bool IsHidden { set; get; }
        public int Id { set; get; }
    }

    public class WidgetData
    {
        public string Description { set; get; }
        public string WidgetType { set; get; }
        public string Type { set; get; }
        public string Api { set; get; }
        public bool IsInteractive { set; get; }
        public WidgetLayout Layout { set; get; }
        public Dictionary<string,string> Properties { set; get; }
    }

    /// <summary>
    /// Width and height keep the JSON text as given, or "null" when absent.
    /// </summary>
    public class WidgetLayout
    {
        public string Width { set; get; }
        public string Height { set; get; }
    }
}
