// Stand-in for the search server (x1proxy.dll) that X1ContentExport's server export and DALLATIX's
// server tags and server report talk to over HTTP. It listens on 127.0.0.1/localhost at the port on
// its command line and serves the files under one folder as the results of any search:
//   X1Server.exe <port> <folder>
// Any path is accepted; requests are told apart by cmd:
//   publishedsearches  two header lines, then the SearchState XML with one ColState per served column
//   results            with reportTerm<i>/reportGroupBy: a plain-text report over the served files;
//                      otherwise writes the results file(s), columns.results and the .completed marker
//                      under export_results and answers the count and the results file names
//   updateTags         keeps the POSTed lines per updateId
//   tagInfo            "Committed" for an updateId it holds
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;

namespace X1Server
{
    static class Program
    {
        static string folder;
        static readonly Dictionary<string, List<string>> tagUpdates = new Dictionary<string, List<string>>();

        // Served columns: display name (ColState, columns.results), header key (results file), value.
        static readonly string[] names = { "Schema", "Source Type", "Name", "Path", "Date/Time", "Document Type", "URI", "Size", "Connector Type UID" };
        static readonly string[] keys = { "schema", "type", "name", "path", "last_modified_time", "extension", "uri", "size", "connector_type_uid" };

        static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], out port) || !Directory.Exists(args[1]))
            {
                Console.Error.WriteLine("usage: X1Server <port> <folder whose files are the search results>");
                return 1;
            }
            folder = Path.GetFullPath(args[1]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("Serving " + folder + " on http://127.0.0.1:" + port + "/");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                int status = 200;
                string reply;
                try
                {
                    reply = Handle(ctx.Request, ref status);
                }
                catch (Exception x)
                {
                    status = 500;
                    reply = "ERROR: " + x.Message;
                }
                Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.RawUrl + " -> " + status);
                byte[] body = Encoding.UTF8.GetBytes(reply);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        static string Handle(HttpListenerRequest rq, ref int status)
        {
            var q = rq.QueryString;
            string updateId = q["updateId"];
            switch (q["cmd"])
            {
                case "publishedsearches":
                    return PublishedSearches((q["uids"] ?? "").Split(','));
                case "results":
                    if (q.AllKeys.Any(k => k != null && (k.StartsWith("reportTerm") || k == "reportGroupBy")))
                        return Report(q);
                    return ExportResults(q["search"] ?? "", q["export_results"], q["export_max_size"]);
                case "updateTags":
                    string posted = new StreamReader(rq.InputStream, Encoding.ASCII).ReadToEnd();
                    if (string.IsNullOrEmpty(updateId))
                    {
                        status = 400;
                        return "ERROR: missing updateId";
                    }
                    if (!tagUpdates.ContainsKey(updateId))
                        tagUpdates[updateId] = new List<string>();
                    var lines = posted.Split('\n').Where(l => l != "").ToList();
                    tagUpdates[updateId].AddRange(lines);
                    return "Received " + lines.Count + " line(s) for update " + updateId;
                case "tagInfo":
                    if (updateId == null || !tagUpdates.ContainsKey(updateId))
                    {
                        status = 404;
                        return "ERROR: unknown updateId " + updateId;
                    }
                    return "Committed " + tagUpdates[updateId].Count + " line(s) for update " + updateId;
                default:
                    status = 400;
                    return "ERROR: unknown cmd " + q["cmd"];
            }
        }

        static string[] Row(string file)
        {
            FileInfo fi = new FileInfo(file);
            string dir = fi.DirectoryName;
            // A share is given the way the files exporter rebuilds it: "//srv/share/dir/" + name.
            bool remote = dir.StartsWith(@"\\");
            string path = remote ? dir.Replace('\\', '/').TrimEnd('/') + "/" : dir;
            return new[] { "Files", remote ? "Remote Files" : "Local Files", fi.Name, path,
                fi.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss"), fi.Extension, new Uri(fi.FullName).AbsoluteUri,
                fi.Length.ToString(), "1" };
        }

        static List<string[]> Rows()
        {
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f).Select(Row).ToList();
        }

        static string PublishedSearches(string[] uids)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("OK\n" + uids.Length + "\n<PublishedSearches>\n");
            foreach (string uid in uids)
            {
                sb.Append("<SearchState TabName=\"" + SecurityElement.Escape(Path.GetFileName(folder)) + "\" UID=\"" + SecurityElement.Escape(uid) + "\">\n");
                for (int i = 0; i < names.Length; i++)
                    sb.Append("<ColState Name=\"" + SecurityElement.Escape(names[i]) + "\" Field=\"" + keys[i] + "\"/>\n");
                sb.Append("</SearchState>\n");
            }
            sb.Append("</PublishedSearches>\n.\n");
            return sb.ToString();
        }

        // Writes <export_results>\<search>\Files.results (count, tab header, one row per served file),
        // rows past export_max_size bytes into Files.results.part1, .part2, ..., then columns.results
        // and Files.results.completed. Answers the count of results files and their full names.
        static string ExportResults(string search, string exportPath, string maxSize)
        {
            if (string.IsNullOrEmpty(exportPath))
                throw new Exception("missing export_results");
            long max;
            if (!long.TryParse(maxSize, out max) || max <= 0)
                max = long.MaxValue;
            string sub = Path.Combine(exportPath, search == "" ? "search" : string.Concat(search.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)));
            Directory.CreateDirectory(sub);
            string resultsFile = Path.Combine(sub, "Files.results");
            List<string[]> rows = Rows();
            Encoding utf8 = new UTF8Encoding(false);
            StreamWriter w = new StreamWriter(resultsFile, false, utf8);
            w.WriteLine(rows.Count);
            w.WriteLine(string.Join("\t", keys));
            long size = 0;
            int part = 0;
            foreach (string[] row in rows)
            {
                string line = string.Join("\t", row);
                if (size > 0 && size + utf8.GetByteCount(line) + 2 > max)
                {
                    w.Close();
                    w = new StreamWriter(resultsFile + ".part" + ++part, false, utf8);
                    size = 0;
                }
                size += utf8.GetByteCount(line) + 2;
                w.WriteLine(line);
            }
            w.Close();
            File.WriteAllLines(Path.Combine(sub, "columns.results"), names.Select((n, i) => keys[i] + "\t" + n + "\t" + i), utf8);
            File.WriteAllText(resultsFile + ".completed", "", utf8);
            return "1\n" + resultsFile + "\n";
        }

        // One line per reportTerm<i> (in order of i), one per group of the reportGroupBy column among the
        // served files whose name or text holds the term (case-insensitive), with item count and, when
        // asked by reportTotal, the column's total.
        static string Report(System.Collections.Specialized.NameValueCollection q)
        {
            List<string[]> rows = Rows();
            List<string> texts = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f)
                .Select(f => File.ReadAllText(f).ToLowerInvariant()).ToList();
            string groupBy = q["reportGroupBy"] ?? "";
            string total = q["reportTotal"];
            int g = Array.IndexOf(names, groupBy);
            int t = total == null ? -1 : Array.IndexOf(names, total);
            StringBuilder sb = new StringBuilder();
            sb.Append("Report on search " + q["search"] + ": " + rows.Count + " result(s)\r\n");
            sb.Append("Term\t" + groupBy + "\tItems" + (total != null ? "\t" + total : "") + "\r\n");
            int n;
            var terms = q.AllKeys.Where(k => k != null && k.StartsWith("reportTerm") && int.TryParse(k.Substring(10), out n))
                .Select(k => new { i = int.Parse(k.Substring(10)), term = q[k] }).OrderBy(x => x.i);
            foreach (var term in terms)
            {
                string lower = term.term.ToLowerInvariant();
                var hits = Enumerable.Range(0, rows.Count).Where(i => rows[i][2].ToLowerInvariant().Contains(lower) || texts[i].Contains(lower));
                var groups = hits.GroupBy(i => g >= 0 ? rows[i][g] : "").ToList();
                if (groups.Count == 0)
                    sb.Append(term.term + "\t\t0" + (total != null ? "\t0" : "") + "\r\n");
                foreach (var grp in groups)
                    sb.Append(term.term + "\t" + grp.Key + "\t" + grp.Count()
                        + (total != null ? "\t" + grp.Sum(i => t >= 0 && long.TryParse(rows[i][t], out long v) ? v : 0) : "") + "\r\n");
            }
            return sb.ToString();
        }
    }
}
