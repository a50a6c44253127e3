// Stands in for the maker's planning service: the web pages it serves (the log-in page the add-in
// opens in its browser control, and the pages behind the cell explorer, row details and sheet
// filter URLs).
namespace PlanningService
{
    using System;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Web;

    /// <summary>
    /// Builds the HTML pages of the service.
    /// </summary>
    public static class WebPages
    {
        /// <summary>
        /// The log-in page: a form; after a good log-in, the page that carries the new ticket, the
        /// user and the session timeout in the elements the add-in reads.
        /// </summary>
        public static string Login(string method, NameValueCollection form, string query)
        {
            string message = string.Empty;
            if (method == "POST")
            {
                ModelNode user = ServiceState.Model.FindUser(form["login"], form["password"]);
                if (user != null)
                {
                    string ticket = ServiceState.Tickets.Issue(user);
                    int seconds = (int)ServiceState.Tickets.Timeout.TotalSeconds;
                    return Page(
                        "Signed in",
                        "<p>Signed in as " + Encode(user.Name) + ".</p>\n"
                        + "<div id=\"ticket\" class=\"session\">" + ticket + "</div>\n"
                        + "<div id=\"user_email\" class=\"session\">" + Encode(user.Get("login")) + "</div>\n"
                        + "<div id=\"session_timeout_secs\" class=\"session\">" + seconds.ToString(CultureInfo.InvariantCulture) + "</div>\n");
                }

                message = "<p class=\"error\">The log-in or password is not valid.</p>\n";
            }

            return Page(
                "Sign in",
                message
                + "<form method=\"post\" action=\"/app" + Encode(query) + "\">\n"
                + "<label>Log-in <input name=\"login\" type=\"text\"/></label><br/>\n"
                + "<label>Password <input name=\"password\" type=\"password\"/></label><br/>\n"
                + "<input type=\"submit\" value=\"Sign in\"/>\n</form>\n");
        }

        /// <summary>
        /// The pages behind the URLs the URL calls hand out. They need the ticket they carry.
        /// </summary>
        public static string Detail(string page, NameValueCollection query, out HttpStatusCode status)
        {
            status = HttpStatusCode.OK;
            ModelNode user = ServiceState.Tickets.Check(query["ticket"]);
            ModelInstance instance = user == null ? null : ServiceState.Model.InstancesOf(user).FirstOrDefault(i => i.Code == query["instance"]);
            if (instance == null)
            {
                status = HttpStatusCode.Unauthorized;
                return Page("Not signed in", "<p>The session is not valid.</p>");
            }

            ModelNode version = instance.FindVersion(query["version"]);
            ModelNode level = ModelNode.Find(instance.Levels, query["level"]);
            ModelNode account = ModelNode.Find(instance.Accounts, query["account"]);
            switch (page)
            {
                case "cell-explorer" when version != null && level != null && account != null:
                    {
                        ModelPeriod period = instance.Calendar.Find(query["time"]);
                        var levels = query["rollup"] == "0" ? new[] { level } : level.SelfAndDescendants().ToArray();
                        var body = new StringBuilder();
                        body.Append("<p>" + Encode(account.Name) + ", " + Encode(level.Name) + ", " + Encode(version.Name) + (period == null ? string.Empty : ", " + Encode(period.Label)) + "</p>\n<table>\n<tr><th>Account</th><th>Level</th><th>Value</th></tr>\n");
                        foreach (ModelNode leaf in account.SelfAndDescendants().Where(a => a.IsLeaf))
                        {
                            foreach (ModelNode part in levels)
                            {
                                double? value = period == null
                                    ? instance.VersionMonths(version).Select(m => instance.Sum(version.Id, new[] { part }, leaf, m)).Aggregate((double?)null, Add)
                                    : instance.Sum(version.Id, new[] { part }, leaf, period);
                                if (value.HasValue)
                                {
                                    body.Append("<tr><td>" + Encode(leaf.Name) + "</td><td>" + Encode(part.Name) + "</td><td>" + SheetGrid.Format(value) + "</td></tr>\n");
                                }
                            }
                        }

                        return Page("Cell explorer", body.Append("</table>\n").ToString());
                    }

                case "row-details" when version != null && level != null && account != null:
                    {
                        var levels = level.SelfAndDescendants().ToArray();
                        var body = new StringBuilder("<p>" + Encode(account.Name) + ", " + Encode(level.Name) + ", " + Encode(version.Name) + "</p>\n<table>\n<tr><th>Period</th><th>Value</th></tr>\n");
                        foreach (ModelPeriod month in instance.VersionMonths(version))
                        {
                            body.Append("<tr><td>" + Encode(month.Label) + "</td><td>" + SheetGrid.Format(instance.Sum(version.Id, levels, account, month)) + "</td></tr>\n");
                        }

                        return Page("Row details", body.Append("</table>\n").ToString());
                    }

                case "sheet-filters" when version != null:
                    {
                        ModelNode sheet = MetadataCalls.FindSheet(instance, query["sheet"]);
                        if (sheet == null)
                        {
                            break;
                        }

                        var levelIds = MetadataCalls.SheetLevels(instance, sheet);
                        string levelNames = string.Join(", ", instance.Levels.SelectMany(l => l.SelfAndDescendants()).Where(l => levelIds.Contains(l.Id)).Select(l => Encode(l.Name)));
                        string accountNames = string.Join(", ", MetadataCalls.SheetAccounts(instance, sheet).Select(a => Encode(a.Name)));
                        return Page("Sheet filters", "<p>" + Encode(sheet.Name) + ", " + Encode(version.Name) + "</p>\n<p>Levels: " + levelNames + "</p>\n<p>Accounts: " + accountNames + "</p>\n");
                    }
            }

            status = HttpStatusCode.NotFound;
            return Page("Not found", "<p>The page does not name an element of the model.</p>");
        }

        private static double? Add(double? total, double? value)
        {
            return value.HasValue ? (total ?? 0) + value.Value : total;
        }

        private static string Encode(string text) => HttpUtility.HtmlEncode(text ?? string.Empty);

        private static string Page(string title, string body)
        {
            return "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"/><title>" + Encode(title) + "</title></head>\n<body>\n<h1>" + Encode(title) + "</h1>\n" + body + "</body></html>\n";
        }
    }
}
