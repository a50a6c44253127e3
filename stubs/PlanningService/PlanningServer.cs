// Stands in for the maker's planning service: the HTTP server on 127.0.0.1 that takes the
// planning client's <call method="..."> XML posts, its JSON paths and the log-in page, checks the
// ticket issued at log-in, and hands each call to its answer.
namespace PlanningService
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web;
    using System.Xml;
    using System.Xml.Linq;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The HTTP server.
    /// </summary>
    public sealed class PlanningServer
    {
        private const string LogoutPath = "/api/rest/security/v1/default/ralogout";
        private const string TelemetryPath = "/api/rest/appmetrics/v1/default/logs";
        private const string LockQueryPath = "/api/rest/data/v1/default/hypercube/locks/query";
        private const string WritePath = "/api/rest/data/v1/default/hypercube";

        private static readonly Dictionary<string, Func<ApiCall, XElement>> Methods = new Dictionary<string, Func<ApiCall, XElement>>
        {
            ["exportInstances"] = MetadataCalls.ExportInstances,
            ["exportVersions"] = MetadataCalls.ExportVersions,
            ["exportLevels"] = MetadataCalls.ExportLevels,
            ["exportAccounts"] = MetadataCalls.ExportAccounts,
            ["exportDimensions"] = MetadataCalls.ExportDimensions,
            ["exportSecuredDimensions"] = MetadataCalls.ExportSecuredDimensions,
            ["exportSheets"] = MetadataCalls.ExportSheets,
            ["exportTime"] = MetadataCalls.ExportTime,
            ["exportActiveCurrencies"] = MetadataCalls.ExportActiveCurrencies,
            ["exportCalendar"] = MetadataCalls.ExportCalendar,
            ["exportAttributes"] = MetadataCalls.ExportAttributes,
            ["exportModelElementSequenceNumbers"] = MetadataCalls.ExportModelElementSequenceNumbers,
            ["getModelVersion"] = MetadataCalls.GetModelVersion,
            ["getModelMessages"] = MetadataCalls.GetModelMessages,
            ["getCellExplorerUrl"] = MetadataCalls.GetCellExplorerUrl,
            ["getRowDetailsUrl"] = MetadataCalls.GetRowDetailsUrl,
            ["getSheetFilterUrl"] = MetadataCalls.GetSheetFilterUrl,
            ["excelPlanning"] = SheetCalls.ExcelPlanning,
            ["customReportValues"] = ReportCalls.CustomReportValues,
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly string baseAddress;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningServer"/> class.
        /// </summary>
        public PlanningServer(int port)
        {
            this.baseAddress = "http://127.0.0.1:" + port + "/";
            this.listener.Prefixes.Add(this.baseAddress);
        }

        /// <summary>
        /// Gets the address the server answers at.
        /// </summary>
        public string BaseAddress => this.baseAddress;

        /// <summary>
        /// Starts listening and serves requests until the process ends.
        /// </summary>
        public void Run()
        {
            this.listener.Start();
            Console.WriteLine("Planning service stand-in listening on " + this.baseAddress);
            while (true)
            {
                HttpListenerContext context = this.listener.GetContext();
                Task.Run(() => this.Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                if (path == "/app")
                {
                    NameValueCollection form = context.Request.HttpMethod == "POST" ? HttpUtility.ParseQueryString(ReadBody(context.Request)) : new NameValueCollection();
                    Reply(context, HttpStatusCode.OK, "text/html", WebPages.Login(context.Request.HttpMethod, form, context.Request.Url.Query));
                }
                else if (path.StartsWith("/app/", StringComparison.Ordinal))
                {
                    string page = WebPages.Detail(path.Substring(5), HttpUtility.ParseQueryString(context.Request.Url.Query), out HttpStatusCode status);
                    Reply(context, status, "text/html", page);
                }
                else if (path == LogoutPath || path == TelemetryPath || path == LockQueryPath || path == WritePath)
                {
                    this.ServeJson(context, path);
                }
                else if (context.Request.HttpMethod == "POST")
                {
                    Reply(context, HttpStatusCode.OK, "application/xml", this.ServeCall(ReadBody(context.Request)).ToString(SaveOptions.DisableFormatting));
                }
                else
                {
                    Reply(context, HttpStatusCode.NotFound, "text/plain", "Not found");
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                Reply(context, HttpStatusCode.OK, "application/xml", Responses.Error("500", ex.Message).ToString(SaveOptions.DisableFormatting));
            }
        }

        private XElement ServeCall(string body)
        {
            XElement element;
            try
            {
                element = XElement.Parse(body);
            }
            catch (XmlException)
            {
                return Responses.Error("Invalid-argument", "The request is not an XML call.");
            }

            var call = new ApiCall { Element = element, BaseAddress = this.baseAddress };
            XElement credentials = element.Element("credentials");
            call.Ticket = (string)credentials?.Attribute("ticket");
            call.User = call.Ticket != null
                ? ServiceState.Tickets.Check(call.Ticket)
                : ServiceState.Model.FindUser((string)credentials?.Attribute("login"), (string)credentials?.Attribute("password"));
            if (call.User == null)
            {
                return Responses.AuthenticationFailure();
            }

            List<ModelInstance> instances = ServiceState.Model.InstancesOf(call.User).ToList();
            string instanceCode = (string)credentials.Attribute("instanceCode");
            call.Instance = string.IsNullOrEmpty(instanceCode)
                ? instances.FirstOrDefault(i => i.Code == call.User.Get("defaultInstance")) ?? instances.FirstOrDefault()
                : instances.FirstOrDefault(i => i.Code == instanceCode);
            if (call.Instance == null)
            {
                return Responses.Error("error-authorization-failure", "The user may not use the instance.");
            }

            call.CallerModelVersion = (string)credentials.Attribute("versionId");
            if (call.Method == null || !Methods.TryGetValue(call.Method, out Func<ApiCall, XElement> answer))
            {
                return Responses.Error("Invalid-argument", "The method " + call.Method + " is not known.");
            }

            return answer(call);
        }

        private void ServeJson(HttpListenerContext context, string path)
        {
            string authorization = context.Request.Headers["Authorization"] ?? string.Empty;
            string ticket = authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? authorization.Substring(7).Trim() : null;
            ModelNode user = ServiceState.Tickets.Check(ticket);
            if (user == null)
            {
                Reply(context, HttpStatusCode.Unauthorized, "application/json", "{\"success\":false,\"message\":\"The session ticket is not valid.\"}");
                return;
            }

            // The hypercube calls of Set Values work on the instance the query names.
            if (path == LockQueryPath || path == WritePath)
            {
                ModelInstance instance = ServiceState.Model.InstancesOf(user).FirstOrDefault(i => i.Code == context.Request.QueryString["instanceCode"]);
                if (instance == null)
                {
                    Reply(context, HttpStatusCode.Forbidden, "application/json", "{\"success\":false,\"message\":\"The user may not use the instance.\"}");
                    return;
                }

                JObject body = JObject.Parse(ReadBody(context.Request));
                JObject answer = path == LockQueryPath ? ReportCalls.LockInfo(instance, body) : ReportCalls.Write(instance, body);
                Reply(context, (bool?)answer["success"] == false ? HttpStatusCode.BadRequest : HttpStatusCode.OK, "application/json", answer.ToString(Newtonsoft.Json.Formatting.None));
                return;
            }

            // Telemetry records are taken and dropped; the log-out ends the ticket's session.
            if (path == LogoutPath)
            {
                ServiceState.Tickets.End(ticket);
            }

            Reply(context, HttpStatusCode.OK, "application/json", "{\"success\":true}");
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static void Reply(HttpListenerContext context, HttpStatusCode status, string contentType, string text)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(text);
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }
    }
}
