// Replacement for the game's analytics endpoint, which cannot be had here, written for this
// project: listens on 127.0.0.1 at the port given on the command line, answers
// GET /analytics/analytics.php and /analytics/highscore.php with 200 and prints each request's
// fields as one line.
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

public static class Program
{
    static readonly string[] analyticsFields = { "recordID", "varKey", "value", "session" };
    static readonly string[] highScoreFields = { "recordID", "score", "initials", "session" };

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("analytics endpoint listening on http://127.0.0.1:" + port + "/");
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string path = context.Request.Url.AbsolutePath;
            string[] fields = path == "/analytics/analytics.php" ? analyticsFields
                : path == "/analytics/highscore.php" ? highScoreFields : null;
            context.Response.StatusCode = context.Request.HttpMethod == "GET" && fields != null ? 200 : 404;
            if (context.Response.StatusCode == 200)
                Console.WriteLine(Record(path, context.Request.QueryString, fields));
            context.Response.Close();
        }
    }

    static string Record(string path, NameValueCollection query, string[] fields)
    {
        var line = new StringBuilder(path.Substring("/analytics/".Length));
        foreach (string field in fields)
            line.Append(' ').Append(field).Append('=').Append(query[field]);
        return line.ToString();
    }
}
