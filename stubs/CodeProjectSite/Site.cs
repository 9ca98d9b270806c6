// A stand-in for the Code Project site's member pages, not the real site. It renders a member's
// profile, latest comments and articles pages from a JSON data file, read again on each request, in
// the markup that the library's parsers read. It listens on 127.0.0.1 only and answers the
// requests for http://www.codeproject.com/... that reach it through a proxy setting.
// Start it with: dotnet run --project stubs/CodeProjectSite -- PORT DATA.json
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

namespace CodeProjectSite
{
    /// <summary>
    /// Serves the member pages from the data file until stopped.
    /// </summary>
    public class Site
    {
        /// <summary>
        /// How many comments the latest comments page lists at a time
        /// </summary>
        public const int CommentsPerPage = 5;

        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        private readonly TcpListener listener;
        private readonly String dataPath;

        public Site(int port, String dataPath)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.dataPath = dataPath;
        }

        /// <summary>
        /// The port listened on, once started (useful when started on port 0)
        /// </summary>
        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(delegate ()
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
                    }
                }
                catch (SocketException) { } // Stop() ends the loop
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        public static void Main(String[] args)
        {
            Site site = new Site(int.Parse(args[0]), args[1]);
            site.Start();
            Console.WriteLine("Stand-in for the Code Project site on 127.0.0.1:" + site.Port + ", data from " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Answers one request: its line holds the absolute URL when it comes through a proxy.
        /// </summary>
        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream);
                String[] request = (reader.ReadLine() ?? "").Split(' ');
                while (!String.IsNullOrEmpty(reader.ReadLine())) { }

                String status = "200 OK", page;
                try
                {
                    page = request.Length > 1 ? Render(new Uri(new Uri("http://www.codeproject.com"), request[1])) : null;
                }
                catch (Exception e) // for example a data file read while it is being written
                {
                    status = "500 Internal Server Error";
                    page = e.Message;
                }
                if (page == null)
                {
                    status = "404 Not Found";
                    page = "Not Found";
                }
                byte[] body = Encoding.UTF8.GetBytes(page);
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status
                    + "\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }

        /// <summary>
        /// Renders the page at this URL, or returns null when there is none.
        /// </summary>
        private String Render(Uri url)
        {
            NameValueCollection query = HttpUtility.ParseQueryString(url.Query);
            String key; // the query parameter that names the member on this page
            switch (url.AbsolutePath)
            {
                case "/script/Membership/Profiles.aspx": key = "mid"; break;
                case "/script/Forums/LatestComments.aspx": key = "fmid"; break;
                case "/script/Articles/MemberArticles.aspx": key = "amid"; break;
                default: return null;
            }
            String id = query[key];
            Dictionary<String, Member> members = JsonSerializer.Deserialize<Dictionary<String, Member>>(File.ReadAllText(dataPath), Options);

            StringBuilder html = new StringBuilder("<html>\n<body>\n");
            Member member;
            if (id == null || !members.TryGetValue(id, out member))
            {
                html.AppendLine("<p>No member has that ID.</p>");
            }
            else if (key == "mid")
            {
                Profile(html, id, member);
            }
            else if (key == "fmid")
            {
                Comments(html, id, member, int.Parse(query["pgnumpager"] ?? "1"));
            }
            else
            {
                Articles(html, member);
            }
            return html.Append("</body>\n</html>\n").ToString();
        }

        private static void Profile(StringBuilder html, String id, Member member)
        {
            html.AppendLine("<h4><a name=\"1\"/></a>1.&nbsp;").AppendLine(member.Name + "</h4>");
            html.AppendLine("<b><span id=\"ctl00_MC_MR_ctl00_S\" class=\"" + member.Status + "\">" + member.Status + "</span></b>");
            html.AppendLine("<table>");
            Row(html, "<td class=\"SmallText\"><a href=\"/script/Forums/LatestComments.aspx?fmid=" + id + "\">Messages Posted</a></td>",
                "<td class=\"SmallText\" align=\"left\">" + Count(member.Messages) + " - " + Count(member.MessagePoints) + "</td>");
            Row(html, "<td class=\"SmallText\"><a href=\"/script/Articles/MemberArticles.aspx?amid=" + id + "\">Articles Submitted</a></td>",
                "<td class=\"SmallText\" align=\"left\">" + Count(member.ArticlesSubmitted) + " - " + Count(member.ArticlePoints) + "</td>");
            if (member.Biography != null)
            {
                Row(html, "<td class=\"SmallText\">Biography</td>", "<td  class=\"SmallText\" align=\"left\" colspan=\"2\" width=\"100%\">"
                    + member.Biography.Replace("\r\n", "\n").Replace("\n", "<br />") + "</td>");
            }
            if (member.Location != null)
            {
                Row(html, "<td class=\"SmallText\">Location</td>", "<td  class=\"SmallText\" align=\"left\" colspan=\"2\"><img src=\"/script/Geo/Images/flag.gif\" /> "
                    + member.Location + "</td>");
            }
            if (member.JobTitle != null)
            {
                Row(html, "<td class=\"SmallText\">Job Title</td>", "<td class=\"SmallText\" align=\"left\" colspan=\"2\">" + member.JobTitle + "</td>");
            }
            if (member.Company != null)
            {
                Row(html, "<td class=\"SmallText\">Company</td>", "<td class=\"SmallText\" align=\"left\" colspan=\"2\">" + member.Company + "</td>");
            }
            if (member.MemberSince != null)
            {
                Row(html, "<td class=\"SmallText\">Member since</td>", "<td class=\"SmallText\" align=\"left\" colspan=\"2\">\n"
                    + member.MemberSince.Value.ToString("dddd, MMMM d, yyyy", Invariant) + "</td>");
            }
            if (member.Homepage != null)
            {
                Row(html, "<td class=\"SmallText\">Homepage</td>", "<td class=\"SmallText\" align=\"left\" colspan=\"2\"><a href=\"" + member.Homepage + "\">"
                    + member.Homepage + "</a></td>");
            }
            html.AppendLine("</table>");
        }

        private static void Row(StringBuilder html, String label, String value)
        {
            html.AppendLine("<tr>").AppendLine(label).AppendLine(value).AppendLine("</tr>");
        }

        private static void Comments(StringBuilder html, String id, Member member, int page)
        {
            List<Comment> comments = member.Comments ?? new List<Comment>();
            for (int i = (page - 1) * CommentsPerPage; i < Math.Min(page * CommentsPerPage, comments.Count); i++)
            {
                // An entry names either the article it belongs to, or the message and where it was posted.
                if (comments[i].Article != null)
                {
                    html.AppendLine("<div class=\"SmallText subdue\"><i>Article \"" + comments[i].Article + "\"").AppendLine("</i></div>");
                }
                else
                {
                    html.AppendLine("<div class=\"SmallText subdue\"><i>" + comments[i].Name).AppendLine("</i> posted in " + comments[i].In + "</div>");
                }
            }
            if (page * CommentsPerPage < comments.Count)
            {
                html.AppendLine("<a href=\"/script/Forums/LatestComments.aspx?fmid=" + id + "&amp;pgnumpager=" + (page + 1) + "\">Next</a>");
            }
        }

        private static void Articles(StringBuilder html, Member member)
        {
            int index = 0;
            foreach (ArticleData article in member.Articles ?? new List<ArticleData>())
            {
                String block = "ctl00_MC_AR_ctl" + (index++).ToString("00", Invariant) + "_MAS";
                html.AppendLine("<span id=\"" + block + "\">");
                html.AppendLine("<b><a id=\"" + block + "_T\" href=\"" + article.Link + "\">" + article.Title + "</a></b>");
                if (article.LastUpdated != null) html.AppendLine("Last Updated: " + article.LastUpdated.Value.ToString("d MMM yyyy", Invariant) + "&nbsp;");
                if (article.PageViews != null) html.AppendLine("Page Views: " + Count(article.PageViews.Value) + "&nbsp;");
                if (article.Rating != null) html.AppendLine("Rating: " + article.Rating.Value.ToString(Invariant) + " / 5&nbsp;");
                if (article.Votes != null) html.AppendLine("Votes: " + article.Votes.Value.ToString(Invariant) + "&nbsp;");
                if (article.Popularity != null) html.AppendLine("Popularity: " + article.Popularity.Value.ToString(Invariant) + "&nbsp;");
                html.AppendLine("<div class=\"SmallText\">" + article.Description + "</div>");
                html.AppendLine("</span>");
            }
        }

        /// <summary>
        /// Writes a count with thousands separators, as the site does
        /// </summary>
        private static String Count(int value)
        {
            return value.ToString("N0", Invariant);
        }
    }

    /// <summary>
    /// One member in the data file, keyed there by member ID
    /// </summary>
    public class Member
    {
        public String Name { get; set; }
        public String Status { get; set; }
        public int Messages { get; set; }
        public int MessagePoints { get; set; }
        public int ArticlesSubmitted { get; set; }
        public int ArticlePoints { get; set; }
        public String Biography { get; set; }
        public String Location { get; set; }
        public String JobTitle { get; set; }
        public String Company { get; set; }
        public DateTime? MemberSince { get; set; }
        public String Homepage { get; set; }
        public List<Comment> Comments { get; set; }
        public List<ArticleData> Articles { get; set; }
    }

    /// <summary>
    /// A comment entry: either Article (the article's name), or Name and In (Article, Forum or Page)
    /// </summary>
    public class Comment
    {
        public String Article { get; set; }
        public String Name { get; set; }
        public String In { get; set; }
    }

    public class ArticleData
    {
        public String Title { get; set; }
        public String Link { get; set; }
        public String Description { get; set; }
        public DateTime? LastUpdated { get; set; }
        public int? PageViews { get; set; }
        public double? Rating { get; set; }
        public int? Votes { get; set; }
        public double? Popularity { get; set; }
    }
}
